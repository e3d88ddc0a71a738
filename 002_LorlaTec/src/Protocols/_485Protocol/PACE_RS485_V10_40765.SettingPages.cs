/*
 * Builds this protocol's two settings pages. The parameter page reuses the base class's packs and
 * passes them through WithChargeCurrentProtect2. The system page is assembled here as eight titled
 * groups: voltage, current, battery number, start-up current, intermittent charge, capacity, cycle
 * and production info. Most entries carry RelayCommands that resolve the BMS, ConfigManager,
 * TaskManager and the CommunicationLink registered under the selected protocol name when clicked,
 * and do nothing unless the BMS reports a connection. A thread-pool task then pauses polling,
 * enqueues one SendPack and resumes polling. Some commands reach into bms.SystemCfgs by fixed
 * index, so group and entry order matters.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class PACE_RS485_V10 : RS485Protocal
    {
        #region SystemConfigs

        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the whole parameter collection first, and the wrapper's result
            // is returned directly, so every pack the base adds reaches WithChargeCurrentProtect2
            // before the page sees it.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// A fresh collection with new SystemConfig objects and new commands is built on every
        /// call. The commands do not capture BmsInstance; they resolve the BMS and the link from
        /// BootStrapper at the moment they run.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> result = new ObservableCollection<SystemSettingPack>();
            //电压
            SystemSettingPack VolPack = new SystemSettingPack(BmsInstance);
            VolPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Every entry on this page starts at 0.0 and is bound to BmsInstance. The value shown
            // or sent later comes from the BMS model, not from this constructor argument.
            SystemConfig BasePack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance);
            BasePack.IsTextBox = true;
            BasePack.CanCalibration = true;
            // This command shows the pattern every command below repeats: resolve the services,
            // require a connection, then stop polling, enqueue one frame and resume polling on a
            // background task. Only the link method that builds the frame changes from entry to
            // entry.
            BasePack.Calibration = new RelayCommand(() =>
            {
                // Services are resolved when the command executes, not when the page is built. If
                // the selected protocol name changes after the page is generated, the link used is
                // the one registered under the new name.
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                // When the BMS is not connected, the command returns without sending anything and
                // without telling the caller.
                if (bms.IsConnect)
                {
                    // The command returns to its caller at once. The stop, send and resume steps
                    // run on a thread-pool task.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the task returns before building a frame
                        // and before calling ContinuePolling. The calibration is then not sent at
                        // all.
                        if (!taskManager.StopPolling(true)) return;

                        // The link receives the whole BMS object, so the frame is built from
                        // whatever state that object holds when the task runs.
                        SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                        // The frame is queued while polling is paused, so it is enqueued between
                        // the stop and resume calls.
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            VolPack.Configs.Add(BasePack);
            SystemConfig TotalPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
            TotalPack.IsTextBox = true;
            TotalPack.CanCalibration = true;
            // Same sequence as the base-voltage command. Only the frame changes, built by
            // CalibrationTotalVoltage.
            TotalPack.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        SendPack sendPack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            VolPack.Configs.Add(TotalPack);
            result.Add(VolPack);
            //电流
            SystemSettingPack CurrentPack = new SystemSettingPack(BmsInstance);
            CurrentPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // This entry becomes Configs[0] of the current group, the slot the reset command below
            // writes through bms.SystemCfgs[1].
            SystemConfig ReferenceCurrentPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
            ReferenceCurrentPack.CanCalibration = true;
            ReferenceCurrentPack.IsTextBox = true;
            // Sends the charging-current calibration frame built from the BMS state. The reset
            // command below sends the same frame after zeroing the value first.
            ReferenceCurrentPack.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            ReferenceCurrentPack.CanReset = true;
            // Reset is calibration with a zero value. The task writes 0 into the model and then
            // sends the same CalibrationChargingCurrent frame the calibrate button sends.
            ReferenceCurrentPack.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The value is written only after polling has stopped, so the zero is in
                        // the model before the link reads it. Index [1] is the current group and
                        // [0] is the charge entry, matching the order in which groups and entries
                        // are added in this method. Reordering either changes which entry gets
                        // zeroed.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0; //充电基准电流
                        SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            CurrentPack.Configs.Add(ReferenceCurrentPack);
            SystemConfig ZeroCurrentPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
            ZeroCurrentPack.IsTextBox = true;
            ZeroCurrentPack.CanCalibration = true;
            // Zero-current calibration has no reset command. It only sends the
            // CurrentZeroCalibration frame.
            ZeroCurrentPack.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        SendPack sendPack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            CurrentPack.Configs.Add(ZeroCurrentPack);
            // This is the third entry added to the current group, after charge and zero. Its reset
            // therefore addresses it as Configs[2].
            SystemConfig DisChargeCurrentPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
            DisChargeCurrentPack.CanCalibration = true;
            DisChargeCurrentPack.IsTextBox = true;
            DisChargeCurrentPack.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) return;

                        // Same stop, enqueue and resume sequence, with the frame from
                        // CalibrationDisChargingCurrent.
                        SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            DisChargeCurrentPack.CanReset = true;
            // Like the charge reset, this zeroes the discharge value in the model and then sends
            // the ordinary discharge calibration frame.
            DisChargeCurrentPack.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // Index [1] is the current group and [2] is the discharge entry. The zero
                        // value depends on the charge and zero-current entries being added before
                        // this one.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0; //放电基准电流
                        SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            CurrentPack.Configs.Add(DisChargeCurrentPack);
            result.Add(CurrentPack);
            //电池串数
            SystemSettingPack MachinePack = new SystemSettingPack(BmsInstance);
            MachinePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig NumberBatteryPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance);
            NumberBatteryPack.IsTextBox = true;
            NumberBatteryPack.CanWrite = true;
            // Writes the battery number with SetNumberOfBattery. The frame is built from the BMS
            // object, and there is no read command for this entry.
            NumberBatteryPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        var send = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            MachinePack.Configs.Add(NumberBatteryPack);
            result.Add(MachinePack);
            //限流
            SystemSettingPack LimitPack = new SystemSettingPack(BmsInstance);
            LimitPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig LimitCurrentPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
            // The item source arguments (1, 1, 350) are set even though the entry is shown as a
            // text box. Any limit on the typed value depends on how SystemConfig uses them.
            LimitCurrentPack.SetItemSource(1, 1, 350);
            LimitCurrentPack.CanWrite = true;
            LimitCurrentPack.IsTextBox = true;
            LimitCurrentPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // Writes the limit parameters from the BMS object through
                        // SetCurrentLimitParameters.
                        SendPack sendPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            LimitCurrentPack.CanRead = true;
            LimitCurrentPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // Reading passes only the BMS address. The request frame therefore depends
                        // only on the address, and the reply is handled outside this command.
                        SendPack sendPack = link.ReadCurrentLimitParameters(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            LimitPack.Configs.Add(LimitCurrentPack);
            // Unlike the other entries, this one is built with the string key "0x99_0809" and no
            // BmsInstance. The write command finds it again through GlobalMaster.GetSystemConfig
            // with the same key, so both strings must stay identical.
            SystemConfig BalancePack = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0.0);
            BalancePack.SetItemSource(5, 1, 100);
            BalancePack.IsCheckBox = true;
            BalancePack.CanWrite = true;
            // This write does not resolve a CommunicationLink. It builds the frame with this
            // class's own ControlCommand method.
            BalancePack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The category is chosen from the checkbox state when the task runs, not
                        // when the button is pressed. A checked box sends StartUpLimit and an
                        // unchecked one sends CloseLimit.
                        ControlCategory controlCategory = GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.StartUpLimit : ControlCategory.CloseLimit;
                        SendPack sendPack = ControlCommand(controlCategory, bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            BalancePack.CanRead = true;
            // Reading neither stops polling nor sends a frame. It only sets DefaultStatus on a
            // background task, and only while the BMS is connected.
            BalancePack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            LimitPack.Configs.Add(BalancePack);
            result.Add(LimitPack);
            //间歇充电
            SystemSettingPack SocPack = new SystemSettingPack(BmsInstance);
            SocPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // This value is picked from a combo box filled by SetItemSource(75, 1, 96), not typed.
            SystemConfig CalibrationLimitPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
            CalibrationLimitPack.IsComboBox = true;
            CalibrationLimitPack.SetItemSource(75, 1, 96);
            CalibrationLimitPack.CanWrite = true;
            CalibrationLimitPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The chosen value reaches the device through
                        // SetCapacityReleasePercentage, which receives the whole BMS object.
                        SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SocPack.Configs.Add(CalibrationLimitPack);
            result.Add(SocPack);
            //新增管理类容量配置
            SystemSettingPack PackCapacityPack = new SystemSettingPack(BmsInstance);
            PackCapacityPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity entries have no commands of their own. Reading and writing are
            // done for all of them together by the group.
            SystemConfig CapacityPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance);
            CapacityPack.IsTextBox = true;
            SystemConfig FullyCapacitPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance);
            FullyCapacitPack.IsTextBox = true;
            SystemConfig DesignCapacityPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance);
            DesignCapacityPack.IsTextBox = true;
            PackCapacityPack.Configs.Add(CapacityPack);
            PackCapacityPack.Configs.Add(FullyCapacitPack);
            PackCapacityPack.Configs.Add(DesignCapacityPack);
            // HasRead and HasWrite, and the Read and Write commands, are set on the group instead
            // of on single entries. The three values are therefore sent and requested as one unit.
            PackCapacityPack.HasRead = true;
            PackCapacityPack.HasWrite = true;
            PackCapacityPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // A single SetPACKCapacityInfo frame carries the capacity values from the
                        // BMS object.
                        SendPack sendPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            PackCapacityPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // As with the other reads, only the address goes into the request.
                        SendPack sendPack = link.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            result.Add(PackCapacityPack);
            //循环次数
            SystemSettingPack CirclePack = new SystemSettingPack(BmsInstance);
            CirclePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig CircleTimesPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
            // The item source spans 0 to 65535, but the write command below accepts only values
            // below 65535.
            CircleTimesPack.SetItemSource(0, 1, 65535);
            CircleTimesPack.IsTextBox = true;
            CircleTimesPack.CanWrite = true;
            CircleTimesPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Index [6] is the cycle group, the seventh group added in this method, and [0] is
                // its only entry. The check reads the value from the BMS model, not from this
                // local SystemConfig.
                double circleTimes = bms.SystemCfgs[6].Configs[0].SetValue;
                // The range check runs on the calling thread, before the connection check. Values
                // of 0 or 1200 pass. A value of 65535 or a negative value is dropped silently,
                // with no polling pause and no frame.
                if (circleTimes < 65535 && circleTimes >= 0)
                {
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;

                            // SetNumberOfCharges receives the whole BMS object and builds the
                            // frame from the cycle value held there.
                            SendPack sendPack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            CirclePack.Configs.Add(CircleTimesPack);
            result.Add(CirclePack);
            //生产信息
            SystemSettingPack ProductionInformationPack = new SystemSettingPack(BmsInstance);
            ProductionInformationPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig MainBoardPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance);
            // IsText and IsTextBox are both set on the two production-info entries. How they
            // combine depends on how SystemConfig and the view use them.
            MainBoardPack.IsText = true;
            MainBoardPack.IsTextBox = true;
            MainBoardPack.CanWrite = true;
            MainBoardPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // Writes board production information from the BMS object through
                        // SetBMSProductInformation. Neither production-info entry has a read
                        // command here.
                        SendPack sendPack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            ProductionInformationPack.Configs.Add(MainBoardPack);
            SystemConfig PackMasterPack = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance);
            PackMasterPack.IsText = true;
            PackMasterPack.IsTextBox = true;
            PackMasterPack.CanWrite = true;
            PackMasterPack.CanWrite = true;
            PackMasterPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;

                        // The pack production information is sent by SetPACKProductInformation in
                        // a separate frame from the board information above.
                        SendPack sendPack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            ProductionInformationPack.Configs.Add(PackMasterPack);
            result.Add(ProductionInformationPack);

            // The groups are returned in the order they were added. The fixed indexes used by the
            // reset and cycle commands rely on this order.
            return result;
        }

        #endregion
    }
}
