/*
 * Builds the settings pages for this RS-232 protocol: a temperature table from a shared helper,
 * and eight titled groups of voltage, current, battery-count, start-up, intermittent-charge,
 * capacity, cycle and product settings whose rows carry Calibration, Reset, Read or Write
 * commands. Most device commands share one shape. On click they resolve the BMS, the config
 * manager, the task manager and the communication link registered under the selected protocol
 * name. Only when the BMS is connected do they start a background task that stops polling, queues
 * the frame built by the link (or by ControlCommand), then resumes polling. Some handlers reach
 * rows by position in bms.SystemCfgs, so the order in which groups and rows are added here
 * matters.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 模组ARS协议
    /// </summary>
    public partial class BS_PACE_232_ARS_V11 : RS232Protocal
    {
        /// <summary>
        /// 温度行：AnalyseData 把各应答的第一组读作 otw/otp/otr（过温），第二组读作 utw/utp/utr（欠温）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The row layout is decided by the shared high/low temperature builder, not by this
            // class.
            return HighLowTemperatureRows();
        }

        /// <summary>
        /// Groups are added in a fixed order: voltage, current, battery count, start-up current,
        /// intermittent charge, capacity, cycles, product info. The index-based handlers below
        /// (SystemCfgs[1] and SystemCfgs[6]) assume this order, so keep them in step if groups or
        /// rows are moved.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // A new collection is built on every call, so each call produces its own rows and its
            // own command objects.
            ObservableCollection<SystemSettingPack> packs = new ObservableCollection<SystemSettingPack>();

            // First group (index 0): base and total voltage rows that only calibrate and have no
            // Read or Write.
            SystemSettingPack pack1 = new SystemSettingPack(BmsInstance);
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // The label is looked up in the resource table once, at build time, and passed in as a
            // plain string.
            SystemConfig sc1_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            sc1_0.IsTextBox = true;
            sc1_0.CanCalibration = true;
            // Services are resolved inside the command, at click time, so the link used belongs to
            // whichever protocol is selected then, not when the page was built.
            sc1_0.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                // The connection check runs on the thread that executes the command. When the BMS
                // is disconnected the click does nothing and shows nothing.
                if (bms.IsConnect)
                {
                    // The exchange runs in a separate task so the command returns at once. Nothing
                    // waits on that task, so the page is not told whether the frame was queued.
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // The frame is built only after polling is paused and is queued before
                        // polling resumes. A false from StopPolling ends the task before either
                        // call, so nothing is sent and ContinuePolling is not called.
                        var pack = link.CalibrationReferenceVoltage(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack1.Configs.Add(sc1_0);

            SystemConfig sc1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            sc1_1.IsTextBox = true;
            sc1_1.CanCalibration = true;
            sc1_1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // The same pause, queue and resume sequence as the base-voltage row, with
                        // the total-voltage calibration frame.
                        var pack = link.CalibrationTotalVoltage(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack1.Configs.Add(sc1_1);
            packs.Add(pack1);


            // Second group, index 1 by the order above. Its rows are charge current (Configs[0]),
            // zero current (Configs[1]) and discharge current (Configs[2]), the positions the
            // Reset handlers depend on.
            SystemSettingPack pack2 = new SystemSettingPack(BmsInstance);
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig sc2_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            sc2_0.CanCalibration = true;
            sc2_0.IsTextBox = true;
            sc2_0.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        var pack = link.CalibrationChargingCurrent(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            // Charge current gets a Reset as well as a Calibration; the zero-current row has no
            // Reset.
            sc2_0.CanReset = true;
            sc2_0.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Given the group order above, this is the charge-current row. Its entered
                        // value is replaced by 0 before the frame is built, so Reset reuses the
                        // same CalibrationChargingCurrent command as Calibration, just after
                        // zeroing. The write happens on the background task, after polling has
                        // stopped.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var pack = link.CalibrationChargingCurrent(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });

            pack2.Configs.Add(sc2_0);

            SystemConfig sc2_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            sc2_1.IsTextBox = true;
            sc2_1.CanCalibration = true;
            sc2_1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Zero-current calibration has its own link method and no entered value is
                        // touched here.
                        var pack = link.CurrentZeroCalibration(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack2.Configs.Add(sc2_1);
            SystemConfig sc2_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            sc2_2.CanCalibration = true;
            sc2_2.IsTextBox = true;
            sc2_2.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Same calibration sequence for the discharge row; its Reset below differs
                        // only by zeroing the value first.
                        var pack = link.CalibrationDisChargingCurrent(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            sc2_2.CanReset = true;
            sc2_2.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Index 2 is the third row of the current group (charge, zero, discharge),
                        // so this zeroes the discharge value before the discharge calibration
                        // frame is built.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var pack = link.CalibrationDisChargingCurrent(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack2.Configs.Add(sc2_2);
            packs.Add(pack2);


            // Third group (index 2): a single battery-count row.
            SystemSettingPack pack3 = new SystemSettingPack(BmsInstance);
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig sc3_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            sc3_0.IsTextBox = true;
            sc3_0.CanWrite = true;
            // This row can be written but has no Read command attached.
            sc3_0.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        var pack = link.SetNumberOfBattery(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack3.Configs.Add(sc3_0);
            packs.Add(pack3);


            // Fourth group (index 3) holds the start-up current row and the limit-gear checkbox.
            SystemSettingPack pack4 = new SystemSettingPack(BmsInstance);
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            SystemConfig sc4_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            sc4_0.SetItemSource(1, 1, 350);
            sc4_0.CanWrite = true;
            sc4_0.IsTextBox = true;
            sc4_0.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Writing uses SetCurrentLimitParameters; the matching Read below uses
                        // ReadCurrentLimitParameters.
                        var pack = link.SetCurrentLimitParameters(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });

            sc4_0.CanRead = true;
            sc4_0.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Read frames take bms.SelectPack, the selected pack, while write frames
                        // take the whole BMS object.
                        var pack = link.ReadCurrentLimitParameters(bms.SelectPack);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack4.Configs.Add(sc4_0);

            // This row uses a different constructor: a string key and a GlobalMaster label, with
            // no BmsInstance. Write finds the row again with GetSystemConfig and the same key
            // string, so the two literals must stay identical.
            SystemConfig sc4_1 = new SystemConfig(
                        "0x99_0809",
                        GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            sc4_1.SetItemSource(5, 1, 100);
            sc4_1.IsCheckBox = true;
            sc4_1.CanWrite = true;
            sc4_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Only the BMS and the task manager are resolved; no link is needed because the
                // frame comes from this protocol's own ControlCommand.
                var bms = BootStrapper.Resolve<BMS>();
                var manager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // The checkbox value (BValue) picks the category: checked sends
                        // ControlCategory.法动 and unchecked sends ControlCategory.恢复. Either frame
                        // is addressed to the selected pack.
                        var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.法动 : ControlCategory.恢复, bms.SelectPack);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });

            sc4_1.CanRead = true;
            // Read sends no frame and leaves polling alone; when connected it only sets
            // DefaultStatus from a background task.
            sc4_1.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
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
            pack4.Configs.Add(sc4_1);
            packs.Add(pack4);

            // Fifth group (index 4): one combo-box row for the intermittent-charge limit.
            SystemSettingPack pack5 = new SystemSettingPack(BmsInstance);
            pack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            SystemConfig sc5_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            sc5_0.IsComboBox = true;
            // The combo box gets its selectable values from this call. Write then hands the BMS to
            // SetCapacityReleasePercentage; there is no Read.
            sc5_0.SetItemSource(75, 1, 96);
            sc5_0.CanWrite = true;
            sc5_0.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        var pack = link.SetCapacityReleasePercentage(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });

            pack5.Configs.Add(sc5_0);
            packs.Add(pack5);


            // Sixth group (index 5): remaining, full and design capacity. The three rows have no
            // commands of their own and are read and written together through the group.
            SystemSettingPack pack6 = new SystemSettingPack(BmsInstance);
            pack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig sc6_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            sc6_0.IsTextBox = true;
            pack6.Configs.Add(sc6_0);

            SystemConfig sc6_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            sc6_1.IsTextBox = true;
            pack6.Configs.Add(sc6_1);

            SystemConfig sc6_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            sc6_2.IsTextBox = true;
            pack6.Configs.Add(sc6_2);

            // These flags are set together with the group-level Read and Write commands assigned
            // below.
            pack6.HasRead = true;
            pack6.HasWrite = true;

            pack6.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Writing is done once for the whole group through SetPACKCapacityInfo
                        // rather than row by row.
                        var pack = link.SetPACKCapacityInfo(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });

            pack6.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // Reading the group uses the selected pack, like the other Read handlers.
                        var pack = link.GetPACKCapacityInfo(bms.SelectPack);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });

            packs.Add(pack6);

            // Seventh group, index 6, matching the SystemCfgs[6].Configs[0] lookup in the
            // cycle-count Write.
            SystemSettingPack pack7 = new SystemSettingPack(BmsInstance);
            pack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig sc7_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            sc7_0.SetItemSource(0, 1, 65535);
            sc7_0.IsTextBox = true;
            sc7_0.CanWrite = true;
            sc7_0.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range is checked before anything else is resolved. A value of 65535 fails `<
                // 65535` and -1 fails `>= 0`, so both are dropped with no message; a value such as
                // 300 passes and goes on to the usual connection check and send.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var manager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            //停止轮询任务
                            if (!manager.StopPolling(true)) return;
                            var pack = link.SetNumberOfCharges(bms);//获取下发命令
                            manager.Transfer_Enqueue(pack);//命令入列
                            manager.ContinuePolling(true);//继续轮询
                        });
                    }
                }
            });
            pack7.Configs.Add(sc7_0);
            packs.Add(pack7);

            // Eighth group (index 7): product text rows whose labels are literal strings rather
            // than resource keys.
            SystemSettingPack pack8 = new SystemSettingPack(BmsInstance);
            pack8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig sc8_0 = new SystemConfig("BMS", 0, BmsInstance);
            sc8_0.IsText = true;
            sc8_0.IsTextBox = true;
            sc8_0.CanWrite = true;
            sc8_0.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        // The BMS product string is sent through SetBMSProductInformation; the
                        // barcode row below uses SetPACKProductInformation.
                        var pack = link.SetBMSProductInformation(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack8.Configs.Add(sc8_0);
            SystemConfig sc8_1 = new SystemConfig("PCB BarCode", 0, BmsInstance);
            sc8_1.IsText = true;
            sc8_1.IsTextBox = true;
            sc8_1.CanWrite = true;
            sc8_1.CanWrite = true;
            sc8_1.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var manager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询任务
                        if (!manager.StopPolling(true)) return;
                        var pack = link.SetPACKProductInformation(bms);//获取下发命令
                        manager.Transfer_Enqueue(pack);//命令入列
                        manager.ContinuePolling(true);//继续轮询
                    });
                }
            });
            pack8.Configs.Add(sc8_1);
            packs.Add(pack8);
            // The caller receives all eight groups in the order they were added.
            return packs;
        }
    }
}
