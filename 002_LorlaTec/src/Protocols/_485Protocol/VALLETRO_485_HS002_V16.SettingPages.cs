/*
 * Builds this RS485 protocol's two sets of settings pages. The parameter pages come from the base
 * class and pass through WithOverChargeDelay. The system pages are twelve SystemSettingPack
 * groups, each holding SystemConfig fields whose read, write, calibration or reset buttons are
 * RelayCommands. Most handlers resolve their services when clicked, do nothing if the BMS is not
 * connected, and otherwise on a background task stop polling, queue one frame and resume polling.
 * Frames come either from the selected CommunicationLink or from this protocol's own GenCommand,
 * ControlCommand, GetHeating and SetHeating.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V16 : RS485Protocal
    {
        /// <summary>
        /// 参数页：0xAF 应答的第四个值过充延时（BmsCfgs[1] 的 3 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the parameter pages first. The collection WithOverChargeDelay
            // returns from them is what callers receive, so any change in the base pages flows
            // through it.
            return WithOverChargeDelay(base.GenSettingPack());
        }

        /// <summary>
        /// Builds the groups in a fixed order: voltage calibration, current calibration, battery
        /// count, start-up current, intermittent charge, capacity, cycles, product info,
        /// temperature, record count, high temperature and heating. Handlers below index
        /// bms.SystemCfgs with positions that match this order: 1 for current, 6 for cycles, 8 for
        /// temperature and 10 for high temperature. Inserting or reordering groups shifts what
        /// those handlers read or zero.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Each syscfgs.Add below appends at the next index. Those indices are the group
            // numbers the handlers use.
            var syscfgs = new ObservableCollection<SystemSettingPack>();

            //电压采样校准
            SystemSettingPack pack = new SystemSettingPack(BmsInstance);
            // Titles and labels are fetched as strings once, when the page is built, through the
            // key constants in SystemConfigAndHardware.
            pack.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_Voltage);

            // Text-box field with a calibration button. The handler passes the whole BMS to the
            // link method rather than this field's value, so the frame is built from the BMS
            // model.
            SystemConfig packageVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_BaseVoltage), 0, BmsInstance);
            packageVoltage.IsTextBox = true;
            packageVoltage.CanCalibration = true;
            // Services are resolved on each click rather than captured at build time. The command
            // therefore uses the BMS, TaskManager and link that are registered when the button is
            // pressed.
            packageVoltage.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the selected protocol's name. The calibration frame is
                // built by whichever protocol ConfigManager has selected at click time, which need
                // not be this class.
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // When the BMS is not connected the click does nothing and gives no feedback.
                if (bms.IsConnect)
                {
                    // The exchange runs on a background task, so the command handler returns at
                    // once instead of waiting on StopPolling and frame building.
                    Task.Factory.StartNew(() =>
                    {
                        // StopPolling(true) must succeed before a frame is queued. If it returns
                        // false, the task exits without sending and without calling
                        // ContinuePolling.
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.CalibrationReferenceVoltage(bms);
                        // ContinuePolling is called right after Transfer_Enqueue returns. Nothing
                        // here waits for or checks the reply.
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Same flow as the base voltage field, but the link builds the frame with
            // CalibrationTotalVoltage.
            SystemConfig totalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_TotalVoltage), 0, BmsInstance);
            totalVoltage.IsTextBox = true;
            totalVoltage.CanCalibration = true;
            totalVoltage.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Base voltage is item 0 and total voltage item 1 of group 0.
            pack.Configs.Add(packageVoltage);
            pack.Configs.Add(totalVoltage);
            syscfgs.Add(pack);

            //电流采样校准
            SystemSettingPack otherpack = new SystemSettingPack(BmsInstance);
            otherpack.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_Current);

            // Charge current is item 0 of group 1. The reset handler below reaches it by that
            // position.
            SystemConfig chgCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_ChargeCurrent), 0, BmsInstance);
            chgCurrent.CanCalibration = true;
            chgCurrent.IsTextBox = true;
            chgCurrent.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reset reuses the charge-current calibration frame. It first forces the stored value
            // to zero and then builds the same calibration command.
            chgCurrent.CanReset = true;
            chgCurrent.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SystemCfgs[1].Configs[0] matches the charge-current field by position in
                        // the order built here. It is zeroed on the background task after polling
                        // stops and before CalibrationChargingCurrent is built from the same bms.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var cmd = currentComm.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            otherpack.Configs.Add(chgCurrent);


            // Zero-current calibration is item 1 of the current group, between charge and
            // discharge. It has a calibration button but no reset.
            SystemConfig zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_ZeroCurrent), 0, BmsInstance);
            zeroCurrent.IsTextBox = true;
            zeroCurrent.CanCalibration = true;
            zeroCurrent.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            otherpack.Configs.Add(zeroCurrent);

            // Discharge current is added third, so it is item 2 of group 1.
            SystemConfig disCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_DisChargeCurrent), 0, BmsInstance);
            disCurrent.CanCalibration = true;
            disCurrent.IsTextBox = true;
            disCurrent.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Like the charge reset, this zeroes the field and then sends the ordinary discharge
            // calibration frame.
            disCurrent.CanReset = true;
            disCurrent.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Configs[2] is the discharge field only because zeroCurrent sits between
                        // it and charge current. Moving zeroCurrent changes which field this reset
                        // zeroes.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var cmd = currentComm.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            otherpack.Configs.Add(disCurrent);
            syscfgs.Add(otherpack);

            //电池数量设置
            SystemSettingPack locPack = new SystemSettingPack(BmsInstance);
            // The group title uses the literal key SysConfig_BMS_NUM_Setting, which has no
            // constant in SystemConfigAndHardware. The field label uses
            // SysConfig_Battery_NUM_Setting.
            locPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            //电池数量设置
            SystemConfig bmsNumberSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_Battery_NUM_Setting), 0, BmsInstance);
            bmsNumberSetting.IsTextBox = true;
            // Only a write button is configured for the battery count; there is no read command.
            bmsNumberSetting.CanWrite = true;
            bmsNumberSetting.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetNumberOfBattery receives the whole BMS rather than this field, so the
                        // link takes what it sends from the BMS model.
                        var cmd = currentComm.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            locPack.Configs.Add(bmsNumberSetting);
            syscfgs.Add(locPack);



            //启动电流设置
            SystemSettingPack limitGearPack = new SystemSettingPack(BmsInstance);
            limitGearPack.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_StartUpCurrentSetting);

            SystemConfig limitCurrentPackage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_StartUpCurrent), 0, BmsInstance);
            limitCurrentPackage.SetItemSource(1, 1, 230);//范围大得很
            // Start-up current has both write and read buttons, each in its own handler.
            limitCurrentPackage.CanWrite = true;
            limitCurrentPackage.IsTextBox = true;
            limitCurrentPackage.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Write passes the whole BMS to SetCurrentLimitParameters.
                        var cmd = currentComm.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limitCurrentPackage.CanRead = true;
            limitCurrentPackage.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read passes only bms.SelectPack, so the request targets the currently
                        // selected pack.
                        var cmd = currentComm.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limitGearPack.Configs.Add(limitCurrentPackage);

            //容错机制
            SystemConfig toleranceGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_LimitGear), 0);

            toleranceGear.SetItemSource(5, 1, 100);
            toleranceGear.IsCheckBox = true;
            toleranceGear.CanWrite = true;
            toleranceGear.Write = new RelayCommand(() =>
            {
                // No CommunicationLink is resolved here, because the frame comes from this
                // protocol's own ControlCommand.
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack cmd;
                        // The check-box state picks the frame. Checked sends ControlCategory.ON
                        // and unchecked sends OFF, both for bms.SelectPack.
                        if (GlobalMaster.GetSystemConfig("0x99_0809").BValue)
                        {
                            cmd = ControlCommand(ControlCategory.ON, bms.SelectPack);
                        }
                        else
                        {
                            cmd = ControlCommand(ControlCategory.OFF, bms.SelectPack);
                        }
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            toleranceGear.CanRead = true;
            toleranceGear.Read = new RelayCommand(() =>
            {
                // Read neither stops polling nor queues a frame. When connected, it only sets
                // DefaultStatus to true on a background task.
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            // The check-box field joins the start-up current field as item 1 of group 3.
            limitGearPack.Configs.Add(toleranceGear);

            syscfgs.Add(limitGearPack);

            SystemSettingPack beep = new SystemSettingPack(BmsInstance);
            beep.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_IntermitentChargeSetting);

            SystemConfig updateSwitch = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_IntermitentChargeLimit), 0, BmsInstance);
            // Combo box whose items come from SetItemSource(75, 1, 96). Its write sends
            // SetCapacityReleasePercentage built from the whole BMS.
            updateSwitch.IsComboBox = true;
            updateSwitch.SetItemSource(75, 1, 96);
            updateSwitch.CanWrite = true;
            updateSwitch.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            beep.Configs.Add(updateSwitch);
            syscfgs.Add(beep);

            //容量信息
            SystemSettingPack powerSettingPack = new SystemSettingPack(BmsInstance);
            powerSettingPack.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_Electricity);

            // The three capacity fields get no buttons of their own. Reading and writing are
            // handled once for the whole group below.
            SystemConfig remainPower = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_RemainingCapacity), 0, BmsInstance);
            remainPower.IsTextBox = true;

            SystemConfig fullPower = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_FullyCapacity), 0, BmsInstance);
            fullPower.IsTextBox = true;

            SystemConfig designPower = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_DesignCapacity), 0, BmsInstance);
            designPower.IsTextBox = true;

            powerSettingPack.Configs.Add(remainPower);
            powerSettingPack.Configs.Add(fullPower);
            powerSettingPack.Configs.Add(designPower);
            // HasRead and HasWrite are set on the group, not on the fields. One read command and
            // one write command cover all three values.
            powerSettingPack.HasRead = true; powerSettingPack.HasWrite = true;
            powerSettingPack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetPACKCapacityInfo takes the whole BMS, while the read below addresses
                        // only bms.SelectPack.
                        var cmd = currentComm.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            powerSettingPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            syscfgs.Add(powerSettingPack);


            SystemSettingPack cyclePackage = new SystemSettingPack(BmsInstance);
            cyclePackage.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_Circle);

            SystemConfig cycleValue = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_CircleTimes), 0, BmsInstance);
            // Cycle count is item 0 of group 6, which the write handler indexes directly.
            cycleValue.SetItemSource(0, 1, 65535);
            cycleValue.IsTextBox = true;
            cycleValue.CanWrite = true;
            cycleValue.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The range check runs when clicked, before the connection check. Values from 0 to
                // 65534 pass; 65535 or a negative value makes the click do nothing, with no
                // message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var cmd = currentComm.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            cyclePackage.Configs.Add(cycleValue);
            syscfgs.Add(cyclePackage);

            //产品信息
            SystemSettingPack tmpPackage = new SystemSettingPack(BmsInstance);
            tmpPackage.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_ProductInfo);

            // Both product-info fields are write-only text boxes with IsText set in the
            // initializer. Each sends its own frame, SetBMSProductInformation or
            // SetPACKProductInformation, built from the whole BMS.
            SystemConfig bms_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_BMS_ProductInfo), 0, BmsInstance) { IsText = true };
            bms_ProductInfo.IsTextBox = true;
            bms_ProductInfo.CanWrite = true;
            bms_ProductInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            tmpPackage.Configs.Add(bms_ProductInfo);

            SystemConfig pace_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_PACE_ProductInfo), 0, BmsInstance) { IsText = true };
            pace_ProductInfo.IsTextBox = true;
            pace_ProductInfo.CanWrite = true;
            pace_ProductInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = currentComm.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            tmpPackage.Configs.Add(pace_ProductInfo);
            syscfgs.Add(tmpPackage);

            //温度保护
            SystemSettingPack temperatureWarnPackage = new SystemSettingPack(BmsInstance);
            temperatureWarnPackage.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_TemporarySetting);

            // Seven fields make up group 8. Their Add order below fixes the Configs indices the
            // write handler reads.
            SystemConfig temperatureSwitch = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.TemporarySwitch), 0, BmsInstance);
            SystemConfig chgFullSOC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_CHG_Cut_Off_SOC), 0, BmsInstance);
            SystemConfig dscFullSOC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_DSG_Cut_Off_SOC), 0, BmsInstance);
            SystemConfig chgFullVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_CHG_Cut_Off_Voltage), 0, BmsInstance);
            SystemConfig dscFullVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_DSG_Cut_Off_Voltage), 0, BmsInstance);
            SystemConfig heatingTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.HeatingTime), 0, BmsInstance);
            SystemConfig heatingSwitch = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.HeatingSwitch), 0, BmsInstance);

            // Both check boxes get empty captions for the low and high states.
            temperatureSwitch.IsCheckBox = true;
            temperatureSwitch.CheckBoxLowContent = string.Empty;
            temperatureSwitch.CheckBoxHightContent = string.Empty;
            heatingSwitch.IsCheckBox = true;
            heatingSwitch.CheckBoxLowContent = string.Empty;
            heatingSwitch.CheckBoxHightContent = string.Empty;
            heatingTime.IsTextBox = true;
            chgFullSOC.IsTextBox = true;
            dscFullSOC.IsTextBox = true;
            chgFullVoltage.IsTextBox = true;
            dscFullVoltage.IsTextBox = true;

            // Index map used by the write below: 0 temperature switch, 1 charge cut-off SOC, 2
            // discharge cut-off SOC, 3 charge cut-off voltage, 4 discharge cut-off voltage, 5
            // heating time, 6 heating switch.
            temperatureWarnPackage.Configs.Add(temperatureSwitch);
            temperatureWarnPackage.Configs.Add(chgFullSOC);
            temperatureWarnPackage.Configs.Add(dscFullSOC);
            temperatureWarnPackage.Configs.Add(chgFullVoltage);
            temperatureWarnPackage.Configs.Add(dscFullVoltage);
            temperatureWarnPackage.Configs.Add(heatingTime);
            temperatureWarnPackage.Configs.Add(heatingSwitch);
            temperatureWarnPackage.HasRead = true;
            temperatureWarnPackage.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read builds its frame here rather than through the link. It uses command
                        // byte 0xF2 with an empty payload, addressed to bms.Adr, and stores the
                        // command byte in SendPack.Cmd next to the framed bytes.
                        SendPack sendPack = new SendPack();
                        byte cmd = 0xF2;
                        // GenCommand takes the payload, the device address and the command byte,
                        // and returns the complete frame to queue.
                        byte[] singleData = GenCommand(new byte[0], bms.Adr, cmd);
                        sendPack.Command = singleData;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            temperatureWarnPackage.HasWrite = true;
            temperatureWarnPackage.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0xF0;
                        // The ten-byte payload does not follow display order. Both SOC bytes come
                        // first, then the two voltages, the temperature switch, the heating time
                        // and the heating switch; two-byte values are big-endian.
                        byte[] data = new byte[10];
                        // SOC values are cast to int and then to byte, so only the low eight bits
                        // go out; 90 is sent as 0x5A.
                        data[0] = (byte)(int)bms.SystemCfgs[8].Configs[1].SetValue;
                        data[1] = (byte)(int)bms.SystemCfgs[8].Configs[2].SetValue;
                        // Voltages are cast to int, divided by ten with integer division and split
                        // high byte first. For example, 3650 becomes 365 and is sent as 0x01 then
                        // 0x6D; 3655 also gives 365.
                        data[2] = (byte)((int)bms.SystemCfgs[8].Configs[3].SetValue / 10 >> 8);
                        data[3] = (byte)((int)bms.SystemCfgs[8].Configs[3].SetValue / 10);
                        data[4] = (byte)((int)bms.SystemCfgs[8].Configs[4].SetValue / 10 >> 8);
                        data[5] = (byte)((int)bms.SystemCfgs[8].Configs[4].SetValue / 10);
                        // Check boxes are sent as 1 when BValue is true and 0 otherwise.
                        data[6] = (byte)(bms.SystemCfgs[8].Configs[0].BValue == true ? 1 : 0);
                        // Heating time is sent unscaled as two bytes; 600 goes out as 0x02, 0x58.
                        data[7] = (byte)((int)bms.SystemCfgs[8].Configs[5].SetValue >> 8);
                        data[8] = (byte)(int)bms.SystemCfgs[8].Configs[5].SetValue;
                        data[9] = (byte)(bms.SystemCfgs[8].Configs[6].BValue == true ? 1 : 0);
                        var singleData = GenCommand(data, bms.Adr, cmd);
                        sendPack.Command = singleData;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            syscfgs.Add(temperatureWarnPackage);

            //记录条数
            SystemSettingPack highTemperPackage = new SystemSettingPack(BmsInstance);
            highTemperPackage.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_RecordNum);

            // The record-count group reuses SysConfig_RecordNum for both its title and its single
            // field.
            SystemConfig rnumvalue = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_RecordNum), 0, BmsInstance);
            rnumvalue.IsTextBox = true;
            highTemperPackage.Configs.Add(rnumvalue);
            highTemperPackage.HasRead = true;
            highTemperPackage.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        // The group is read-only: it sends command byte 0xF3 with no payload and
                        // has no write handler.
                        byte cmd = 0xF3;
                        byte[] singleData = GenCommand(new byte[0], bms.Adr, cmd);
                        sendPack.Command = singleData;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            syscfgs.Add(highTemperPackage);

            //高温保护
            SystemSettingPack balanceHT = new SystemSettingPack(BmsInstance);
            balanceHT.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_HighTemperature);

            SystemConfig balanceSwitch = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.IsEnable), 0, BmsInstance);
            balanceSwitch.IsCheckBox = true;
            balanceSwitch.CheckBoxLowContent = string.Empty;
            balanceSwitch.CheckBoxHightContent = string.Empty;
            SystemConfig balanceVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_HighTemperatureWarning), 0, BmsInstance);
            balanceVoltage.IsTextBox = true;
            SystemConfig balanceVoltageDifference = new SystemConfig(ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.SysConfig_HighTemperatureProtect), 0, BmsInstance);
            balanceVoltageDifference.IsTextBox = true;

            // Index map for the write below: item 0 enable, item 1 warning threshold, item 2
            // protection threshold, all in group 10.
            balanceHT.Configs.Add(balanceSwitch);
            balanceHT.Configs.Add(balanceVoltage);
            balanceHT.Configs.Add(balanceVoltageDifference);
            balanceHT.HasRead = true;
            balanceHT.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        // Reading uses command byte 0xF5 and writing uses 0xF4, both sent to
                        // bms.Adr through GenCommand.
                        byte cmd = 0xF5;
                        byte[] singleData = GenCommand(new byte[0], bms.Adr, cmd);
                        sendPack.Command = singleData;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            balanceHT.HasWrite = true;
            balanceHT.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink currentComm = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0xF4;
                        // The five-byte payload is the enable flag, then the warning and
                        // protection thresholds as two big-endian bytes each.
                        byte[] data = new byte[5];
                        data[0] = (byte)(bms.SystemCfgs[10].Configs[0].BValue == true ? 1 : 0);
                        // Each threshold is offset by 273 and scaled by ten before the int cast.
                        // For example, 45 becomes (45 + 273) * 10 = 3180 = 0x0C6C and is sent as
                        // 0x0C then 0x6C. Because the cast follows the multiply, 45.5 gives 3185.
                        data[1] = (byte)((int)((bms.SystemCfgs[10].Configs[1].SetValue + 273) * 10) >> 8);
                        data[2] = (byte)(int)((bms.SystemCfgs[10].Configs[1].SetValue + 273) * 10);
                        data[3] = (byte)((int)((bms.SystemCfgs[10].Configs[2].SetValue + 273) * 10) >> 8);
                        data[4] = (byte)(int)((bms.SystemCfgs[10].Configs[2].SetValue + 273) * 10);
                        var singleData = GenCommand(data, bms.Adr, cmd);
                        sendPack.Command = singleData;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            syscfgs.Add(balanceHT);

            //加热保护
            SystemSettingPack heatingPackage = new SystemSettingPack(BmsInstance);
            heatingPackage.Title = ResourceManager.Current.GetStringResourceByKey(SystemConfigAndHardware.MO_Heating);

            // The open and close labels are built through GlobalMaster from two resource keys
            // each, while the group title uses ResourceManager.
            SystemConfig openHeatTemperature = new SystemConfig(GlobalMaster.GetStringResourceByKey(SystemConfigAndHardware.Open, SystemConfigAndHardware.TemperatureHeader), 0, BmsInstance);
            openHeatTemperature.IsTextBox = true;
            SystemConfig closeHeatTemperature = new SystemConfig(GlobalMaster.GetStringResourceByKey(SystemConfigAndHardware.Close, SystemConfigAndHardware.TemperatureHeader), 0, BmsInstance);
            closeHeatTemperature.IsTextBox = true;
            SystemConfig isHeatEnable = new SystemConfig(GlobalMaster.GetStringResourceByKey(SystemConfigAndHardware.IsEnable), 0, BmsInstance);
            isHeatEnable.IsCheckBox = true;
            isHeatEnable.CheckBoxLowContent = string.Empty;
            isHeatEnable.CheckBoxHightContent = string.Empty;

            // The enable check box is added first, so it is item 0, followed by the open and close
            // temperatures.
            heatingPackage.Configs.Add(isHeatEnable);
            heatingPackage.Configs.Add(openHeatTemperature);
            heatingPackage.Configs.Add(closeHeatTemperature);
            heatingPackage.HasRead = true;
            heatingPackage.Read = new RelayCommand(() =>
            {
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The heating read and write use this protocol's BmsInstance instead of resolving
                // BMS from BootStrapper. They build frames with GetHeating and SetHeating rather
                // than a CommunicationLink.
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var command = GetHeating(BmsInstance.Adr);
                        // ShowSuccess is raised for one second on a separate task started before
                        // the read frame is queued. The flag does not wait for or depend on any
                        // reply.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            heatingPackage.HasWrite = true;
            heatingPackage.Write = new RelayCommand(() =>
            {
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SetHeating receives the whole BmsInstance and builds the write frame
                        // from it.
                        var command = SetHeating(BmsInstance);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            syscfgs.Add(heatingPackage);

            // Every call returns a new collection with new fields and new commands, so each caller
            // gets its own set.
            return syscfgs;
        }

        /// <summary>
        /// The language keys this page names, each the key of the same name in the dictionaries (as VALLETRO_485_HS002_V15 writes them).
        /// </summary>
        private static class SystemConfigAndHardware
        {
            /// <summary>
            /// Each value equals its constant's name. Lookups depend on the string, so changing a
            /// string changes which resource is fetched, while renaming a constant does not.
            /// </summary>
            public const string Close = "Close";
            public const string HeatingSwitch = "HeatingSwitch";
            public const string HeatingTime = "HeatingTime";
            public const string IsEnable = "IsEnable";
            public const string MO_Heating = "MO_Heating";
            public const string Open = "Open";
            public const string SysConfig_BMS_ProductInfo = "SysConfig_BMS_ProductInfo";
            public const string SysConfig_BaseVoltage = "SysConfig_BaseVoltage";
            public const string SysConfig_Battery_NUM_Setting = "SysConfig_Battery_NUM_Setting";
            public const string SysConfig_CHG_Cut_Off_SOC = "SysConfig_CHG_Cut_Off_SOC";
            public const string SysConfig_CHG_Cut_Off_Voltage = "SysConfig_CHG_Cut_Off_Voltage";
            public const string SysConfig_ChargeCurrent = "SysConfig_ChargeCurrent";
            public const string SysConfig_Circle = "SysConfig_Circle";
            public const string SysConfig_CircleTimes = "SysConfig_CircleTimes";
            public const string SysConfig_Current = "SysConfig_Current";
            public const string SysConfig_DSG_Cut_Off_SOC = "SysConfig_DSG_Cut_Off_SOC";
            public const string SysConfig_DSG_Cut_Off_Voltage = "SysConfig_DSG_Cut_Off_Voltage";
            public const string SysConfig_DesignCapacity = "SysConfig_DesignCapacity";
            public const string SysConfig_DisChargeCurrent = "SysConfig_DisChargeCurrent";
            public const string SysConfig_Electricity = "SysConfig_Electricity";
            public const string SysConfig_FullyCapacity = "SysConfig_FullyCapacity";
            public const string SysConfig_HighTemperature = "SysConfig_HighTemperature";
            public const string SysConfig_HighTemperatureProtect = "SysConfig_HighTemperatureProtect";
            public const string SysConfig_HighTemperatureWarning = "SysConfig_HighTemperatureWarning";
            public const string SysConfig_IntermitentChargeLimit = "SysConfig_IntermitentChargeLimit";
            public const string SysConfig_IntermitentChargeSetting = "SysConfig_IntermitentChargeSetting";
            public const string SysConfig_LimitGear = "SysConfig_LimitGear";
            public const string SysConfig_PACE_ProductInfo = "SysConfig_PACE_ProductInfo";
            public const string SysConfig_ProductInfo = "SysConfig_ProductInfo";
            public const string SysConfig_RecordNum = "SysConfig_RecordNum";
            public const string SysConfig_RemainingCapacity = "SysConfig_RemainingCapacity";
            public const string SysConfig_StartUpCurrent = "SysConfig_StartUpCurrent";
            public const string SysConfig_StartUpCurrentSetting = "SysConfig_StartUpCurrentSetting";
            public const string SysConfig_TemporarySetting = "SysConfig_TemporarySetting";
            public const string SysConfig_TotalVoltage = "SysConfig_TotalVoltage";
            public const string SysConfig_Voltage = "SysConfig_Voltage";
            public const string SysConfig_ZeroCurrent = "SysConfig_ZeroCurrent";
            public const string TemperatureHeader = "TemperatureHeader";
            public const string TemporarySwitch = "TemporarySwitch";
        }
    }
}
