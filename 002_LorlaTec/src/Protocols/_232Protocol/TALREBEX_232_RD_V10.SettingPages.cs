/*
 * Builds the settings pages for this RS-232 protocol. The parameter page takes the groups the base
 * class builds and adds one more group. The system page is a new list of titled groups whose rows
 * carry calibrate, reset, read or write commands. Almost every device command runs the same steps:
 * when the button fires, resolve the BMS, the task manager and the communication link named by the
 * selected protocol, and do nothing if the BMS is not connected. Otherwise, on a background task,
 * it stops polling, enqueues one frame and resumes polling. Some commands reach into
 * bms.SystemCfgs by position, and those positions match the order in which groups and rows are
 * added here.
 */
using GalaSoft.MvvmLight.Command;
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
    public partial class TALREBEX_232_RD_V10 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xF1 应答的总压均衡组（BmsCfgs[4]：使能、开启电压、结束电压、关闭时间，均为十分之一）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // Hands the collection built by the base class to AddBmsGroup, with a group title and
            // three rows for start-up voltage, end voltage and close time. Each row gives its own
            // resource key and label text and passes false, while the group passes true. This
            // method returns whatever AddBmsGroup returns.
            return AddBmsGroup(base.GenSettingPack(), Text("ParaConfig_PackBalance"), true,
                BmsRow("ParaConfig_PackBalanceStartUpVoltage", Text("ParaConfig_BalancedStartUpVoltage"), false),
                BmsRow("ParaConfig_PackBalanceEndVoltage", Text("ParaConfig_BalancedEndVoltage"), false),
                BmsRow("ParaConfig_PackBalanceCloseTime", Text("ParaConfig_BalancedCloseTime"), false));
        }

        /// <summary>
        /// Builds a new collection on each call, so groups and their command closures are never
        /// shared between calls. Groups are added in this order: voltage, current, cell count,
        /// start-up current limit, intermittent charge, capacity, charge cycles, production info.
        /// The positional lookups further down, such as bms.SystemCfgs[1] and bms.SystemCfgs[6],
        /// line up with this order.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemPack = new ObservableCollection<SystemSettingPack>();

            #region 电压设置
            // Each group is built against BmsInstance and titled from the resource manager. Its
            // rows appear in the order they are added to Configs.
            SystemSettingPack systemSettingPack_1 = new SystemSettingPack(BmsInstance);
            systemSettingPack_1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // Base-voltage row: a text box with a calibration command only, and no read or write.
            // It starts at 0.
            SystemConfig systemConfig_1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            systemConfig_1_1.IsTextBox = true;
            systemConfig_1_1.CanCalibration = true;
            // The services are resolved when the command fires, not when the page is built. The
            // CommunicationLink used is therefore the one registered under the protocol name
            // selected at click time.
            systemConfig_1_1.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                // When the BMS is not connected the command returns silently: no task starts and
                // polling is left alone.
                if (bms.IsConnect)
                {
                    // The stop, send and resume steps run on a task-pool thread rather than inside
                    // the command handler itself.
                    Task.Factory.StartNew(() =>
                    {
                        // Polling has to stop before a frame is queued. If StopPolling reports
                        // failure, the task exits without building a frame and without calling
                        // ContinuePolling.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = comLink.CalibrationReferenceVoltage(bms);
                        // The frame goes into TaskManager's transfer queue. Polling is resumed
                        // right after the enqueue call returns, not after any reply arrives.
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_1.Configs.Add(systemConfig_1_1);

            // Total-voltage row: built the same way as the base-voltage row, but its calibration
            // sends CalibrationTotalVoltage.
            SystemConfig systemConfig_1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            systemConfig_1_2.IsTextBox = true;
            systemConfig_1_2.CanCalibration = true;
            systemConfig_1_2.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = comLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_1.Configs.Add(systemConfig_1_2);

            systemPack.Add(systemSettingPack_1);
            #endregion

            #region 电流校准
            // Current group. Rows are added as charge current (index 0), zero current (index 1)
            // and discharge current (index 2); the two reset commands below write to indices 0 and
            // 2.
            SystemSettingPack systemSettingPack_2 = new SystemSettingPack(BmsInstance);
            systemSettingPack_2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            SystemConfig systemConfig_2_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            systemConfig_2_2.CanCalibration = true;
            systemConfig_2_2.IsTextBox = true;
            systemConfig_2_2.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = comLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The charge-current row also has a reset command. Reset builds the same
            // CalibrationChargingCurrent frame as calibration.
            systemConfig_2_2.CanReset = true;
            systemConfig_2_2.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Reset is a calibration with the value forced to zero. In the order built
                        // above, bms.SystemCfgs[1].Configs[0] is the charge-current row, and its
                        // SetValue is set to 0 before the frame is built from bms. For example, an
                        // entered 12 becomes 0. The assignment only happens after StopPolling
                        // succeeds, so a failed stop leaves the value as it was.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack send = comLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_2.Configs.Add(systemConfig_2_2);

            // Zero-current row: calibration only, with no reset. It sends CurrentZeroCalibration.
            SystemConfig systemConfig_2_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            systemConfig_2_1.IsTextBox = true;
            systemConfig_2_1.CanCalibration = true;
            systemConfig_2_1.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = comLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_2.Configs.Add(systemConfig_2_1);

            // The discharge-current row mirrors the charge-current row: its calibration and its
            // reset both send CalibrationDisChargingCurrent.
            SystemConfig systemConfig_2_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            systemConfig_2_3.CanCalibration = true;
            systemConfig_2_3.IsTextBox = true;
            systemConfig_2_3.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        SendPack send = comLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig_2_3.CanReset = true;
            systemConfig_2_3.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // In the order built here, index 2 of group 1 is the discharge-current
                        // row. It is zeroed before the discharge calibration frame is built, the
                        // same way the charge reset zeroes index 0.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack send = comLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_2.Configs.Add(systemConfig_2_3);

            systemPack.Add(systemSettingPack_2);
            #endregion

            #region BMS串数设置

            // Cell-count group: a single writable text box with no read command.
            SystemSettingPack systemSettingPack_3 = new SystemSettingPack(BmsInstance);
            systemSettingPack_3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            SystemConfig systemConfig_3_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            systemConfig_3_1.IsTextBox = true;
            systemConfig_3_1.CanWrite = true;
            systemConfig_3_1.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetNumberOfBattery is built from the whole BMS object. The steps around
                        // it match the calibration commands above.
                        var send = comLink.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_3.Configs.Add(systemConfig_3_1);
            systemPack.Add(systemSettingPack_3);
            #endregion

            #region 开机限流参数设置
            SystemSettingPack systemSettingPack_4 = new SystemSettingPack(BmsInstance);
            systemSettingPack_4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");


            SystemConfig systemConfig_4_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // SetItemSource is given 1, 1 and 350 for the start-up current row, and the row is
            // also marked as a text box.
            systemConfig_4_1.SetItemSource(1, 1, 350);
            systemConfig_4_1.CanWrite = true;
            systemConfig_4_1.IsTextBox = true;
            systemConfig_4_1.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The write passes the whole BMS to SetCurrentLimitParameters.
                        var send = comLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Read passes bms.SelectPack to ReadCurrentLimitParameters rather than the whole BMS;
            // it uses the same stop, enqueue and resume steps as the writes.
            systemConfig_4_1.CanRead = true;
            systemConfig_4_1.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var send = comLink.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_4.Configs.Add(systemConfig_4_1);

            // This row uses a different constructor: the string key "0x99_0809", a label looked up
            // through GlobalMaster, and 0, with no BmsInstance. The write command looks up the
            // same key through GlobalMaster.GetSystemConfig, so the two strings have to stay
            // identical.
            SystemConfig systemConfig_4_2 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            systemConfig_4_2.SetItemSource(5, 1, 100);
            systemConfig_4_2.IsCheckBox = true;
            systemConfig_4_2.CanWrite = true;
            systemConfig_4_2.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The checkbox state picks the frame: BValue true sends ControlCategory.ON
                        // and false sends OFF, both for bms.SelectPack. ControlCommand is called
                        // on this protocol instance, not on a CommunicationLink, so this command
                        // resolves neither a ConfigManager nor a link.
                        var send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.ON : ControlCategory.OFF, bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Read on this row sends no frame and does not stop or resume polling.
            systemConfig_4_2.CanRead = true;
            systemConfig_4_2.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // It only sets this protocol's DefaultStatus to true, on a background task
                        // and only while the BMS is connected.
                        this.DefaultStatus = true;
                    });
                }
            });
            systemSettingPack_4.Configs.Add(systemConfig_4_2);
            systemPack.Add(systemSettingPack_4);
            #endregion

            #region 间歇充电设置
            SystemSettingPack systemSettingPack_5 = new SystemSettingPack(BmsInstance);
            systemSettingPack_5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            // The intermittent-charge limit is the only combo-box row on the page. SetItemSource
            // is given 75, 1 and 96.
            SystemConfig systemConfig_5_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            systemConfig_5_1.IsComboBox = true;
            systemConfig_5_1.SetItemSource(75, 1, 96);
            systemConfig_5_1.CanWrite = true;
            systemConfig_5_1.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The write sends SetCapacityReleasePercentage, built from the whole BMS;
                        // this group has no read command.
                        var send = comLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_5.Configs.Add(systemConfig_5_1);
            systemPack.Add(systemSettingPack_5);
            #endregion


            #region 电量
            // Capacity group: the remaining, full and design capacity rows carry no commands of
            // their own.
            SystemSettingPack systemSettingPack_7 = new SystemSettingPack(BmsInstance);
            systemSettingPack_7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            SystemConfig systemConfig_7_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            systemConfig_7_1.IsTextBox = true;
            systemSettingPack_7.Configs.Add(systemConfig_7_1);

            SystemConfig systemConfig_7_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            systemConfig_7_2.IsTextBox = true;
            systemSettingPack_7.Configs.Add(systemConfig_7_2);

            SystemConfig systemConfig_7_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            systemConfig_7_3.IsTextBox = true;
            systemSettingPack_7.Configs.Add(systemConfig_7_3);

            // HasRead and HasWrite move the read and write commands to the group. Each group
            // command enqueues a single frame, whichever of the three rows the user edited.
            systemSettingPack_7.HasRead = true;
            systemSettingPack_7.HasWrite = true;
            systemSettingPack_7.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetPACKCapacityInfo takes the whole BMS, while the group read below
                        // passes only bms.SelectPack to GetPACKCapacityInfo.
                        var send = comLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPack_7.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // As with the other reads, the request is queued and polling resumes at
                        // once; this command does not wait for the reply.
                        var send = comLink.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemPack.Add(systemSettingPack_7);

            #endregion


            #region 充电循环次数
            // Cycle-count group: one writable text box with a range check before sending.
            SystemSettingPack systemSettingPack_8 = new SystemSettingPack(BmsInstance);
            systemSettingPack_8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            SystemConfig systemConfig_8_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // SetItemSource is given 0, 1 and ushort.MaxValue (65535).
            systemConfig_8_1.SetItemSource(0, 1, ushort.MaxValue);
            systemConfig_8_1.IsTextBox = true;
            systemConfig_8_1.CanWrite = true;
            systemConfig_8_1.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The range check runs first, before any service is resolved or the connection is
                // checked. Only values with 0 <= SetValue < 65535 go on. For example, 65534 is
                // sent, while 65535 makes the click do nothing and shows no message.
                // bms.SystemCfgs[6].Configs[0] is the only row of group 6, the cycle-count group,
                // in the order built above.
                if (bms.SystemCfgs[6].Configs[0].SetValue < ushort.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0) //检验
                {
                    ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfCharges is built from the whole BMS once the value has
                            // passed the range check.
                            var send = comLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            systemSettingPack_8.Configs.Add(systemConfig_8_1);
            systemPack.Add(systemSettingPack_8);
            #endregion

            #region 生产流水
            // Production-info group: two write-only text rows, one for the BMS and one for the
            // pack, each with its own command.
            SystemSettingPack systemSettingPack_9 = new SystemSettingPack(BmsInstance);
            systemSettingPack_9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            SystemConfig systemConfig_9_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText and IsTextBox are both set on each of these rows.
            systemConfig_9_1.IsText = true;
            systemConfig_9_1.IsTextBox = true;
            systemConfig_9_1.CanWrite = true;
            systemConfig_9_1.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Sends SetBMSProductInformation built from the whole BMS, with the usual
                        // stop, enqueue and resume steps.
                        var send = comLink.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_9.Configs.Add(systemConfig_9_1);

            SystemConfig systemConfig_9_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            systemConfig_9_2.IsText = true;
            systemConfig_9_2.IsTextBox = true;
            systemConfig_9_2.CanWrite = true;
            systemConfig_9_2.CanWrite = true;
            systemConfig_9_2.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink comLink = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Sends SetPACKProductInformation, which is a separate frame from the BMS
                        // production info above.
                        var send = comLink.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPack_9.Configs.Add(systemConfig_9_2);

            systemPack.Add(systemSettingPack_9);
            #endregion

            // Returns the groups in the order they were added. No command is run while the page is
            // being built; each one runs only when its button fires.
            return systemPack;

        }
    }
}
