/*
 * Builds the settings pages for this RS-232 protocol: GenSystemSettingPack returns an ordered list
 * of SystemSettingPack groups, each holding SystemConfig entries whose flags pick the editor and
 * whose RelayCommands do the work. Nearly every command follows one path when it runs: it resolves
 * the BMS, the TaskManager and the CommunicationLink named by ConfigManager.SelectedProtocolName,
 * does nothing unless the BMS is connected, and then, on a background task, stops polling,
 * enqueues one SendPack and resumes polling. Several handlers read values back through
 * bms.SystemCfgs[group].Configs[item], and those indices line up with the order in which groups
 * and entries are added here, so reordering them changes which value is sent. The Bluetooth-name,
 * SSID and SOC-threshold commands frame their bytes here with GenB35CMD and GenCommand. The
 * module-info write stores a row in a local SQLite table instead of talking to the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_WELNOTEC_V11:RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on each call and fills it group by group. The position of each
        /// Add is the group index that later handlers use through bms.SystemCfgs, so group 0 is
        /// voltage calibration and group 12 is the SOC thresholds.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The insertion order into this collection matters. The reset, cycle-count, module and
            // threshold handlers below address entries by numeric group and item index, and those
            // indices line up with this order.
            var systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            #region 设置 校准
            // Group 0 holds the voltage calibrations. Each entry owns its own Calibration command,
            // and no pack-level Read or Write is set on this group.
            var CalibrationPack = new SystemSettingPack(BmsInstance);

            CalibrationPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            //校准基准电压
            var PackVoltCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            PackVoltCalibration.IsTextBox = true;
            PackVoltCalibration.CanCalibration = true;
            // Calibration command: it does nothing if the BMS is not connected, and otherwise
            // sends the reference-voltage calibration frame. Polling is stopped around the send so
            // that the frame is queued while no polling traffic is being generated.
            PackVoltCalibration.Calibration = new RelayCommand(() =>
            {
                // Services are resolved each time the command runs, not when the page is built.
                // The link therefore follows whatever protocol ConfigManager has selected at that
                // moment.
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                // If the BMS is disconnected, the command returns silently. No message is shown
                // and nothing is queued.
                if (bms.IsConnect)
                {
                    // The work runs through Task.Factory.StartNew, so StopPolling, the enqueue and
                    // ContinuePolling happen off the thread that invoked the command.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling(true) reports failure, the task returns before anything
                        // is enqueued. ContinuePolling is also skipped on this path, because
                        // polling was never paused by this call.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The link builds the SendPack from the whole bms object. The value typed
                        // into this entry reaches the frame only through that object's state.
                        var send = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(send);
                        // Polling resumes only after the frame has been handed to the queue. Every
                        // successful path keeps the order stop, enqueue, continue.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            CalibrationPack.Configs.Add(PackVoltCalibration);

            //校准总电压
            var PackCalibrationTotalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            PackCalibrationTotalVoltage.IsTextBox = true;
            PackCalibrationTotalVoltage.CanCalibration = true;
            // Same flow as the reference-voltage calibration, but the frame comes from
            // link.CalibrationTotalVoltage.
            PackCalibrationTotalVoltage.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                     {
                         if (!taskManager.StopPolling(true))
                         {
                             return;
                         }
                         var send = link.CalibrationTotalVoltage(bms);
                         taskManager.Transfer_Enqueue(send);
                         taskManager.ContinuePolling(true);
                     });

                }
            });
            CalibrationPack.Configs.Add(PackCalibrationTotalVoltage);

            // This group becomes index 0 in the returned list.
            systemSettingPacks.Add(CalibrationPack);
            #endregion


            #region 电流校准
            // Group 1 holds current calibration. Its entries are added in the order charge (item
            // 0), zero (item 1), discharge (item 2). The reset handlers rely on that order through
            // SystemCfgs[1].Configs[0] and Configs[2].
            var SysConfig_CurrentCalibration = new SystemSettingPack(BmsInstance);

            SysConfig_CurrentCalibration.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            //充电校准电流
            var SysConfig_ChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            SysConfig_ChargeCurrent.IsTextBox = true;
            SysConfig_ChargeCurrent.CanCalibration = true;
            // Charge-current calibration sends link.CalibrationChargingCurrent(bms) using the
            // stop, enqueue, continue sequence.
            SysConfig_ChargeCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cur = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cur.SelectedProtocolName));
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var calibrationChargeCurrentSend = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationChargeCurrentSend);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            // This entry also gets a Reset command. Reset reuses the charge-calibration frame but
            // zeroes the entered value first.
            SysConfig_ChargeCurrent.CanReset = true;
            SysConfig_ChargeCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cur = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cur.SelectedProtocolName));
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The value is zeroed after polling has stopped and before the frame is
                        // built, so the frame CalibrationChargingCurrent builds carries 0. The
                        // entered value is overwritten in the model as well, not only in the
                        // frame. Index [1][0] is this charge-current entry.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var calibrationChargeCurrentSend = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationChargeCurrentSend);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            SysConfig_CurrentCalibration.Configs.Add(SysConfig_ChargeCurrent);
            //零点校准
            var SysConfig_OritionCurrentCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            SysConfig_OritionCurrentCalibration.IsTextBox = true;
            SysConfig_OritionCurrentCalibration.CanCalibration = true;
            // Zero-point calibration has a Calibration command but no Reset. It sends
            // link.CurrentZeroCalibration(bms).
            SysConfig_OritionCurrentCalibration.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cur = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cur.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendOritionCurrentLimit = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendOritionCurrentLimit);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            SysConfig_CurrentCalibration.Configs.Add(SysConfig_OritionCurrentCalibration);
            //放电校准电流
            var SysConfig_DisChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            SysConfig_DisChargeCurrent.IsTextBox = true;
            SysConfig_DisChargeCurrent.CanCalibration = true;
            // Discharge-current calibration mirrors the charge entry and uses
            // link.CalibrationDisChargingCurrent.
            SysConfig_DisChargeCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cur = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cur.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var calibrationDisChargeCurrentSend = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationDisChargeCurrentSend);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            SysConfig_DisChargeCurrent.CanReset = true;
            // The discharge Reset works like the charge Reset: it sets item 2 of group 1 to 0,
            // then sends the discharge calibration frame built from that zero.
            SysConfig_DisChargeCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cur = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cur.SelectedProtocolName));
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // Index [1][2] is the discharge entry because the zero-point entry sits
                        // between charge and discharge at item 1.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var calibrationDisChargeCurrentSend = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(calibrationDisChargeCurrentSend);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            SysConfig_CurrentCalibration.Configs.Add(SysConfig_DisChargeCurrent);


            // This group becomes index 1 in the returned list.
            systemSettingPacks.Add(SysConfig_CurrentCalibration);

            #endregion

            #region BMS 模组参数设置
            // Group 2 has a single writable entry for the battery count. Its Write sends
            // link.SetNumberOfBattery(bms).
            var SysConfig_BMS_Para_Setting = new SystemSettingPack(BmsInstance);
            SysConfig_BMS_Para_Setting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var SysConfig_Battery_NUM = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            SysConfig_Battery_NUM.IsTextBox = true;
            SysConfig_Battery_NUM.CanWrite = true;
            SysConfig_Battery_NUM.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendBuff = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SysConfig_BMS_Para_Setting.Configs.Add(SysConfig_Battery_NUM);



            // This group becomes index 2 in the returned list.
            systemSettingPacks.Add(SysConfig_BMS_Para_Setting);

            // Group 3 holds the start-up current entry and the limit on/off checkbox.
            var SysConfig_CurrentLimitPara = new SystemSettingPack(BmsInstance);
            SysConfig_CurrentLimitPara.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            var SysConfig_CurrentResumePara = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The item source for this entry is set up with SetItemSource(1, 1, 350). The write
            // handler adds no range check of its own.
            SysConfig_CurrentResumePara.SetItemSource(1, 1, 350);
            SysConfig_CurrentResumePara.CanWrite = true;
            SysConfig_CurrentResumePara.IsTextBox = true;
            // Write sends link.SetCurrentLimitParameters(bms), which builds the frame from the
            // full bms state.
            SysConfig_CurrentResumePara.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendBuff = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            SysConfig_CurrentResumePara.CanRead = true;
            // Read passes only bms.SelectPack to link.ReadCurrentLimitParameters, so the request
            // is built for the selected pack rather than from the entered value.
            SysConfig_CurrentResumePara.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendBuff = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });



            SysConfig_CurrentLimitPara.Configs.Add(SysConfig_CurrentResumePara);
            //是否限流开启
            var systemConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            systemConfig.SetItemSource(0x05, 1, 100);
            systemConfig.IsCheckBox = true;
            systemConfig.CanWrite = true;
            // This Write resolves no link. It builds the frame with this protocol's own
            // ControlCommand for the selected pack.
            systemConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // A BValue of exactly true chooses EVTURNON, and any other value chooses
                        // EVTURNOFF. The checkbox state is read after polling has stopped, so a
                        // change made while StopPolling waits is still picked up.
                        var sendBuff = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue == true) ? ControlCategory.EVTURNON : ControlCategory.EVTURNOFF, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemConfig.CanRead = true;
            // Read sends nothing to the device. When connected, it only sets this protocol's
            // DefaultStatus to true from a background task, and nothing happens when disconnected.
            systemConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        this.DefaultStatus = true;
                    });

                }
            });

            SysConfig_CurrentLimitPara.Configs.Add(systemConfig);

            // This group becomes index 3 in the returned list.
            systemSettingPacks.Add(SysConfig_CurrentLimitPara);

            // Group 4 has one combo-box entry for the intermittent-charge limit.
            var IntermitentChargeLimitPara = new SystemSettingPack(BmsInstance);
            IntermitentChargeLimitPara.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            var SysConfig_IntermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            SysConfig_IntermitentChargeLimit.IsComboBox = true;
            // The combo box choices come from SetItemSource(75, 1, 96). Write sends
            // link.SetCapacityReleasePercentage(bms) with no further check here.
            SysConfig_IntermitentChargeLimit.SetItemSource(75, 1, 96);
            SysConfig_IntermitentChargeLimit.CanWrite = true;

            SysConfig_IntermitentChargeLimit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendBuff = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            IntermitentChargeLimitPara.Configs.Add(SysConfig_IntermitentChargeLimit);

            // This group becomes index 4 in the returned list.
            systemSettingPacks.Add(IntermitentChargeLimitPara);



            #endregion

            #region 电能设置

            // Group 5 holds the remaining, full-charge and design capacity fields. None of these
            // entries has its own command. Reading and writing are done for the whole group at
            // once through the pack-level Read and Write below.
            var SysConfigElectricitySetting = new SystemSettingPack(BmsInstance);
            SysConfigElectricitySetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            //电池剩余容量
            var SysConfig_RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            SysConfig_RemainingCapacity.IsTextBox = true;
            SysConfigElectricitySetting.Configs.Add(SysConfig_RemainingCapacity);
            //电池满充容量
            var SysConfig_Fully = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            SysConfig_Fully.IsTextBox = true;
            SysConfigElectricitySetting.Configs.Add(SysConfig_Fully);

            var SysConfig_Design = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            SysConfig_Design.IsTextBox = true;
            SysConfigElectricitySetting.Configs.Add(SysConfig_Design);
            // HasRead and HasWrite are set on the pack, not on the entries, so the three
            // capacities travel together in one frame.
            SysConfigElectricitySetting.HasRead = true;
            SysConfigElectricitySetting.HasWrite = true;
            SysConfigElectricitySetting.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SetPACKCapacityInfo takes the whole bms, so all three capacity values
                        // are sent together.
                        var sendselect = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendselect);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            SysConfigElectricitySetting.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // GetPACKCapacityInfo builds a request for the selected pack only. Any
                        // reply is handled outside this method.
                        var sendBuff = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            systemSettingPacks.Add(SysConfigElectricitySetting);

            #endregion

            #region 循环次数设置
            // Group 6 holds the cycle count. Its single entry is item 0, which the range check in
            // Write reads as SystemCfgs[6].Configs[0].
            var SysConfig_CircleSetting = new SystemSettingPack(BmsInstance);
            var SysConfig_Circle = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            SysConfig_CircleSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // The item source is set up with SetItemSource(0, 1, 65535). The Write handler applies
            // its own range test before sending.
            SysConfig_Circle.SetItemSource(0, 1, 65535);
            SysConfig_Circle.IsTextBox = true;
            SysConfig_Circle.CanWrite = true;
            SysConfig_Circle.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Only values from 0 to 65534 pass this test. For example, 65535 or -1 fails it,
                // and the command then returns with no message and nothing sent. The test runs
                // before services are resolved and before the connection check.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // The frame from link.SetNumberOfCharges(bms) is queued only after the
                            // range test and StopPolling have both passed.
                            var sendBuff = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendBuff);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }

            });
            SysConfig_CircleSetting.Configs.Add(SysConfig_Circle);
            systemSettingPacks.Add(SysConfig_CircleSetting);

            #endregion
            #region BMS 产品信息写入
            // Group 7 holds two free-text product-information entries. Each has its own Write, and
            // neither has a Read.
            var SysConfig_ProductInfoSetting = new SystemSettingPack(BmsInstance);
            var SysConfig_BMS_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            SysConfig_ProductInfoSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            SysConfig_BMS_ProductInfo.IsText = true;
            SysConfig_BMS_ProductInfo.IsTextBox = true;
            SysConfig_BMS_ProductInfo.CanWrite = true;

            SysConfig_BMS_ProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Sends the BMS product string through link.SetBMSProductInformation(bms).
                        var sendBuff = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            SysConfig_ProductInfoSetting.Configs.Add(SysConfig_BMS_ProductInfo);
            var SysConfig_PACE_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);

            SysConfig_PACE_ProductInfo.IsText = true;
            SysConfig_PACE_ProductInfo.IsTextBox = true;
            SysConfig_PACE_ProductInfo.CanWrite = true;
            SysConfig_PACE_ProductInfo.CanWrite = true;

            SysConfig_PACE_ProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Sends the pack product string through
                        // link.SetPACKProductInformation(bms). This entry is item 1 of group 7.
                        var sendBuff = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SysConfig_ProductInfoSetting.Configs.Add(SysConfig_PACE_ProductInfo);
            systemSettingPacks.Add(SysConfig_ProductInfoSetting);
            #endregion




            #region B35模组信息
            var cfgManager = BootStrapper.Resolve<ConfigManager>();
            // Group 8 is hidden with IsHide. Its items are, in order: module status (0), MAC (1),
            // firmware version (2), license (3), rssi (4), ssid (5) and password (6). The Write
            // below reads items 1 to 6 by these positions.
            var SysConfig_B35Md = new SystemSettingPack(BmsInstance);
            SysConfig_B35Md.IsHide = true;
            SysConfig_B35Md.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            var SysConfig_BlueToothModuleState = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            SysConfig_BlueToothModuleState.IsText = true;
            SysConfig_BlueToothModuleState.IsTextBox = true;
            SysConfig_B35Md.Configs.Add(SysConfig_BlueToothModuleState);

            var SysConfig_B35MD_MAC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            SysConfig_B35MD_MAC.IsText = true;
            SysConfig_B35MD_MAC.IsTextBox = true;
            SysConfig_B35Md.Configs.Add(SysConfig_B35MD_MAC);
            var SysConfig_B35MD_FV = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            SysConfig_B35MD_FV.IsText = true;
            SysConfig_B35MD_FV.IsTextBox = true;
            SysConfig_B35Md.Configs.Add(SysConfig_B35MD_FV);
            // The last four labels are passed as literal strings rather than looked up through
            // ResourceManager, so they are shown untranslated.
            var SysConfig_License = new SystemConfig("license", 0, BmsInstance);
            SysConfig_License.IsText = true;
            SysConfig_License.IsTextBox = true;
            SysConfig_B35Md.Configs.Add(SysConfig_License);
            var SysConfig_rssi = new SystemConfig("rssi", 0, BmsInstance);
            SysConfig_rssi.IsText = true;
            SysConfig_rssi.IsTextBox = true;
            SysConfig_B35Md.Configs.Add(SysConfig_rssi);
            var SysConfig_ssid = new SystemConfig("ssid", 0, BmsInstance);
            SysConfig_ssid.IsText = true;
            SysConfig_ssid.IsTextBox = true;
            SysConfig_B35Md.Configs.Add(SysConfig_ssid);
            var SysConfig_password = new SystemConfig("password", 0, BmsInstance);
            SysConfig_password.IsText = true;
            SysConfig_password.IsTextBox = true;
            SysConfig_B35Md.Configs.Add(SysConfig_password);
            SysConfig_B35Md.HasRead = true;
            SysConfig_B35Md.HasWrite = true;
            #region Read
            // Pack-level Read: it requests the module's special parameters for the selected pack
            // with link.GetSpecialPara, using the usual stop, enqueue, continue sequence.
            SysConfig_B35Md.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendSpecial = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendSpecial);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            #endregion

            #region Write
            // Pack-level Write does not contact the device. It runs synchronously on the thread
            // that invokes the command, does not check IsConnect, and saves the displayed module
            // values as one row in the local SQLite table.
            SysConfig_B35Md.Write = new RelayCommand(() =>
            {
                // Quote turns null into an empty string and doubles every single quote, so a value
                // fits inside a quoted SQL literal. For example, it's becomes it''s, and null
                // becomes an empty literal, which the NOT NULL columns accept.
                string Quote(string value) => (value ?? string.Empty).Replace("'", "''");

                StringBuilder commandStr = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS makes the first write create the table, and later
                // writes reuse it. Running this statement every time is harmless once the table
                // exists.
                commandStr.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                commandStr.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                commandStr.AppendLine("`date_time` DATE NOT NULL,");
                commandStr.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                commandStr.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                commandStr.AppendLine("`License` VARCHAR(80) NOT NULL,");
                commandStr.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                commandStr.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                commandStr.AppendLine("`Password` VARCHAR(80) NOT NULL");
                commandStr.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(commandStr.ToString());
                StringBuilder writeStr = new StringBuilder();
                // The listed column order must match the order of the value lines below:
                // timestamp, then config items 1 to 6.
                writeStr.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The row is stamped with the local time in yyyy-MM-dd HH:mm:ss form, inside
                // quotes to match the DATE column.
                writeStr.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Items 1 to 6 of group 8 map to MacAddress, FirmwareVersion, License, rssi, ssid
                // and Password. Item 0, the module status, is not stored. The values come from
                // BmsInstance, not from the BMS resolved through BootStrapper as in the other
                // handlers.
                writeStr.AppendLine("'" + Quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                writeStr.AppendLine("'" + Quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                writeStr.AppendLine("'" + Quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                writeStr.AppendLine("'" + Quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                writeStr.AppendLine("'" + Quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                writeStr.AppendLine("'" + Quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                writeStr.AppendLine(");");
                // An affected-row count above zero counts as success. Any other count shows the
                // Fault notice. The notice is shown directly, without a dispatcher call, because
                // this handler does not leave the invoking thread.
                if (SQLiteHelper.ExecuteNonQuery(writeStr.ToString()) > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);

                }
            });

            #endregion

            // This group becomes index 8 in the returned list.
            systemSettingPacks.Add(SysConfig_B35Md);
            #endregion


            #region 模块SN
            // Group 9 is hidden and holds the module serial number as item 0, which the Write
            // length check reads as SystemCfgs[9].Configs[0].
            var SysConfig_B35M = new SystemSettingPack(BmsInstance);
            SysConfig_B35M.IsHide = true;
            SysConfig_B35M.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            var SysConfig_B35ModuleSn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            SysConfig_B35ModuleSn.IsText = true;
            SysConfig_B35ModuleSn.IsTextBox = true;
            SysConfig_B35M.Configs.Add(SysConfig_B35ModuleSn);
            SysConfig_B35M.HasRead = true;
            SysConfig_B35M.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Read requests the stored key for the selected pack with
                        // link.GetCloudKey.
                        var sendBuff = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendBuff);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            SysConfig_B35M.HasWrite = true;
            SysConfig_B35M.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Strings longer than 13 characters are rejected before StopPolling is
                        // called, so polling is left running and nothing is queued. For example,
                        // 13 characters pass and 14 show the error.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // This code runs on a background task, so the notice is marshalled to
                            // the UI thread with DispatcherHelper.CheckBeginInvokeOnUI.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // Reached only when the length is at most 13 and polling has stopped.
                            // The frame comes from link.SetCloudKey(bms).
                            var sendBuff = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(sendBuff);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(SysConfig_B35M);
            #endregion

            #region 蓝牙名称修改
            // Group 10 is hidden. Item 0 is the Bluetooth name, and the handler below reads it as
            // SystemCfgs[10].Configs[0]. Item 1 is an rssi text field that the handler does not
            // use.
            var SysConfig_BLEMD = new SystemSettingPack(BmsInstance);
            SysConfig_BLEMD.IsHide = true;
            SysConfig_BLEMD.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            var SysConfig_BlueToothModuleName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            SysConfig_BlueToothModuleName.IsText = true;
            SysConfig_BlueToothModuleName.IsTextBox = true;
            SysConfig_BLEMD.Configs.Add(SysConfig_BlueToothModuleName);
            var SysConfig_BHEMDrssiSignalStrength = new SystemConfig("rssi", 0, BmsInstance);
            SysConfig_BHEMDrssiSignalStrength.IsText = true;
            SysConfig_BHEMDrssiSignalStrength.IsTextBox = true;
            SysConfig_BLEMD.Configs.Add(SysConfig_BHEMDrssiSignalStrength);
            SysConfig_BLEMD.HasRead = true;
            // This pack's Read command sends the entered name to the module. It builds the frame
            // here rather than through the link.
            SysConfig_BLEMD.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Group 10 holds the Bluetooth name. An empty or null name shows an error
                        // and nothing is sent.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            // Same StopPolling guard as elsewhere. On failure, nothing is queued
                            // and polling is not resumed.
                            if (!taskManager.StopPolling(true)) return;
                            var sendReset = new SendPack();
                            var cmd = (byte)0x67;
                            var str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is one length byte followed by the ASCII bytes. For
                            // example, "ABC" gives a 4-byte buffer: 3, 0x41, 0x42, 0x43.
                            // Encoding.ASCII yields one byte per character, so the copied bytes
                            // exactly fill the remaining slots.
                            var sendbuf = new byte[(str.Length + 1)];
                            // The length is cast to byte, so only names up to 255 characters keep
                            // their true length in this prefix.
                            sendbuf[0] = (byte)str.Length;
                            byte[] pwd = Encoding.ASCII.GetBytes(str);
                            Array.Copy(pwd, 0, sendbuf, 1, pwd.Length);
                            // GenB35CMD wraps the payload with the code 0b1111_0000_0100. The SSID
                            // handler uses the neighbouring code 0b1111_0000_0101 with the same
                            // payload layout.
                            var buffer = GenB35CMD(sendbuf, 0b1111_0000_0100);
                            // GenCommand then wraps that buffer with the BMS address and command
                            // byte 0x67. Cmd is also stored on the SendPack alongside the finished
                            // frame.
                            var send = GenCommand(buffer, bms.Adr, cmd);
                            sendReset.Command = send;
                            sendReset.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendReset);
                            // The background thread sleeps for three seconds after queueing, so
                            // polling stays stopped for that time before ContinuePolling is
                            // called.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            systemSettingPacks.Add(SysConfig_BLEMD);
            #endregion
            #region SSID密码
            // Group 11 is hidden. It has the same layout and flow as the Bluetooth-name group, but
            // it reads SystemCfgs[11].Configs[0] and passes the other GenB35CMD code.
            var SysConfig_SSIDMD = new SystemSettingPack(BmsInstance);
            SysConfig_SSIDMD.IsHide = true;
            SysConfig_SSIDMD.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            var SysConfig_SSIDModulePassword = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            SysConfig_SSIDModulePassword.IsText = true;
            SysConfig_SSIDModulePassword.IsTextBox = true;
            SysConfig_SSIDMD.Configs.Add(SysConfig_SSIDModulePassword);
            var SysConfig_SSIDModulerssiSignalStrength = new SystemConfig("rssi", 0, BmsInstance);
            SysConfig_SSIDModulerssiSignalStrength.IsText = true;
            SysConfig_SSIDModulerssiSignalStrength.IsTextBox = true;
            SysConfig_SSIDMD.Configs.Add(SysConfig_SSIDModulerssiSignalStrength);
            SysConfig_SSIDMD.HasRead = true;
            SysConfig_SSIDMD.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID shows an input prompt on the UI thread. Nothing is
                        // sent, and polling is not touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);

                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var sendReset = new SendPack();
                            var cmd = (byte)0x67;
                            var str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            // Same length-prefixed ASCII payload as the Bluetooth name. For
                            // example, a 5-character SSID gives a 6-byte buffer whose first byte
                            // is 5.
                            var sendbuf = new byte[(str.Length + 1)];
                            sendbuf[0] = (byte)str.Length;
                            byte[] pwd = Encoding.ASCII.GetBytes(str);
                            Array.Copy(pwd, 0, sendbuf, 1, pwd.Length);
                            var buffer = GenB35CMD(sendbuf, 0b1111_0000_0101);
                            var send = GenCommand(buffer, bms.Adr, cmd);
                            sendReset.Command = send;
                            sendReset.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendReset);
                            // The same three-second hold as the name write keeps polling stopped
                            // before it resumes.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            systemSettingPacks.Add(SysConfig_SSIDMD);
            #endregion

            // Group 12 holds the low and high SOC thresholds as items 0 and 1. Each has its own
            // Read and Write with fixed command bytes: 0x92/0x93 for low and 0x94/0x95 for high.
            var SysConfig_SOCThreshold = new SystemSettingPack(BmsInstance);
            SysConfig_SOCThreshold.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_SOCThreshold");
            var SysConfig_LowThreshold1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LowSOCThreshold1"), 0, BmsInstance);
            SysConfig_LowThreshold1.IsTextBox = true;
            SysConfig_LowThreshold1.CanRead = true;
            SysConfig_LowThreshold1.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendReset = new SendPack();
                        var cmd = (byte)0x92;

                        // A read request carries an empty payload. GenCommand alone frames it with
                        // the address and command byte 0x92, without GenB35CMD.
                        var sendbuf = new byte[0];

                        var buffer = GenCommand(sendbuf, bms.Adr, cmd);
                        sendReset.Command = buffer;
                        sendReset.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendReset);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SysConfig_LowThreshold1.CanWrite = true;
            SysConfig_LowThreshold1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Write sends command 0x93 with a one-byte payload holding the low
                        // threshold.
                        var sendReset = new SendPack();
                        var cmd = (byte)0x93;
                        // The value is truncated to int and then to byte. For example, 20.7
                        // becomes 20. In the default unchecked context, 300 keeps only its low
                        // byte and becomes 44, so only 0 to 255 arrive unchanged.
                        var sendbuf = new byte[1] { (byte)(int)bms.SystemCfgs[12].Configs[0].SetValue };

                        var buffer = GenCommand(sendbuf, bms.Adr, cmd);
                        sendReset.Command = buffer;
                        sendReset.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendReset);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SysConfig_SOCThreshold.Configs.Add(SysConfig_LowThreshold1);


            var SysConfig_HighThreshold1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighSOCThreshold1"), 0, BmsInstance);
            SysConfig_HighThreshold1.IsTextBox = true;
            SysConfig_HighThreshold1.CanRead = true;
            SysConfig_HighThreshold1.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendReset = new SendPack();
                        // Reads the high threshold with command 0x94 and an empty payload, framed
                        // the same way as the low-threshold read.
                        var cmd = (byte)0x94;

                        var sendbuf = new byte[0];

                        var buffer = GenCommand(sendbuf, bms.Adr, cmd);
                        sendReset.Command = buffer;
                        sendReset.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendReset);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SysConfig_HighThreshold1.CanWrite = true;
            SysConfig_HighThreshold1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = (BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName));
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var sendReset = new SendPack();
                        var cmd = (byte)0x95;
                        // Reads item 1 of group 12, the high threshold, using the same
                        // int-then-byte narrowing as the low threshold, and sends it with command
                        // 0x95.
                        var sendbuf = new byte[1] { (byte)(int)bms.SystemCfgs[12].Configs[1].SetValue };

                        var buffer = GenCommand(sendbuf, bms.Adr, cmd);
                        sendReset.Command = buffer;
                        sendReset.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendReset);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SysConfig_SOCThreshold.Configs.Add(SysConfig_HighThreshold1);
            // This group becomes index 12, the last entry in the returned list.
            systemSettingPacks.Add(SysConfig_SOCThreshold);


            // The caller receives all thirteen groups. Any code that indexes SystemCfgs by number
            // depends on this exact order.
            return systemSettingPacks;

        }
    }
}
