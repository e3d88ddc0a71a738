/*
 * Builds the settings pages for this protocol as an ordered list of titled groups, each holding
 * labelled settings, and wires each setting's buttons to commands that send packets to the battery
 * pack. Every command follows the same path: it resolves the shared BMS, ConfigManager,
 * TaskManager and the CommunicationLink registered under the currently selected protocol name,
 * does nothing when the BMS is not connected, and otherwise switches to a background task. That
 * task stops polling, builds one SendPack, queues it and resumes polling. The order in which
 * groups and settings are added matters, because some commands reach settings through fixed
 * positions in bms.SystemCfgs.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT037_GN_UART_HS001_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on each call, with the voltage, current, address, start-up
        /// current, intermittent charge, capacity, cycle and product-info groups in that order, so
        /// a group's position here is its index in the list.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // An ObservableCollection lets a bound view see groups as they are added, although
            // every group is added before the method returns.
            ObservableCollection<SystemSettingPack> list = new ObservableCollection<SystemSettingPack>();

            //电压
            SystemSettingPack voltageSettingPack = new SystemSettingPack(BmsInstance);
            // Titles and labels are looked up by resource key at build time, so switching the
            // language later does not change these strings.
            voltageSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Each setting starts at 0.0 and is tied to BmsInstance; the value shown or sent comes
            // from that bound object, not from this method.
            SystemConfig baseVoltageSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance);
            baseVoltageSetting.IsTextBox = true;
            baseVoltageSetting.CanCalibration = true;
            // The delegate runs each time the button is pressed, not when the page is built, so
            // every service is looked up at that moment.
            baseVoltageSetting.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                // The BMS is resolved from the container instead of using BmsInstance, so the
                // command acts on whatever BMS the container holds when the button is pressed.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is resolved by the selected protocol name, so the packet bytes come
                // from whichever CommunicationLink matches the current selection, which need not
                // be this class.
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                // When the BMS is not connected, the press is ignored without any message.
                if (bms.IsConnect)
                {
                    // The work runs on a background task, so the command returns at once and
                    // reports no result. If StopPolling(true) returns false, nothing is sent and
                    // this code does not call ContinuePolling either.
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;
                        // The calibration packet is built from the whole BMS object, so it uses
                        // the values entered in the bound settings when the task runs.
                        SendPack pack = communication.CalibrationReferenceVoltage(bms);
                        // The packet only enters the transfer queue here; its actual sending and
                        // any reply are handled by TaskManager.
                        taskManager.Transfer_Enqueue(pack);
                        // Polling is resumed right after queueing, without waiting for the queued
                        // packet to be sent.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageSettingPack.Configs.Add(baseVoltageSetting);
            SystemConfig totalVoltageSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
            totalVoltageSetting.IsTextBox = true;
            totalVoltageSetting.CanCalibration = true;
            // Follows the same stop, enqueue and resume sequence as the base-voltage calibration,
            // but builds a total-voltage packet.
            totalVoltageSetting.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Builds the total-voltage calibration packet from the current BMS state.
                        SendPack pack = communication.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageSettingPack.Configs.Add(totalVoltageSetting);
            list.Add(voltageSettingPack);

            // 电流
            SystemSettingPack currentSettingPack = new SystemSettingPack(BmsInstance);
            currentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig chargeCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
            chargeCurrentSetting.CanCalibration = true;
            chargeCurrentSetting.IsTextBox = true;
            // Charge-current calibration uses the same background sequence and builds its packet
            // from the bound value.
            chargeCurrentSetting.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;


                        SendPack pack = communication.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            chargeCurrentSetting.CanReset = true;
            // Reset reuses the charge-current calibration packet after setting the stored value to
            // zero, so a reset is a calibration to 0.0.
            chargeCurrentSetting.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Index 1 is the position of the current group in the list this method
                        // builds, and Configs[0] is the charge-current entry, so reordering either
                        // one would zero a different setting. The zero is written inside the
                        // background task, after polling has stopped and before the packet is
                        // built, so the packet carries 0.0.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                        // This is the same call the Calibrate button makes, so the only difference
                        // from a calibration is the zeroed value.
                        SendPack pack = communication.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(chargeCurrentSetting);
            SystemConfig zeroCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
            zeroCurrentSetting.IsTextBox = true;
            zeroCurrentSetting.CanCalibration = true;
            // Zero-current calibration has no Reset command, unlike the charge and discharge
            // entries around it.
            zeroCurrentSetting.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Builds the zero-current calibration packet from the BMS.
                        SendPack pack = communication.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(zeroCurrentSetting);
            SystemConfig dischargeCurrentSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
            dischargeCurrentSetting.CanCalibration = true;
            dischargeCurrentSetting.IsTextBox = true;
            // Discharge-current calibration follows the same stop, enqueue and resume pattern as
            // the charge entry.
            dischargeCurrentSetting.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        SendPack pack = communication.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            dischargeCurrentSetting.CanReset = true;
            // The discharge reset works like the charge reset, but targets the third entry in the
            // current group.
            dischargeCurrentSetting.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Configs[2] is the discharge-current entry, because zero current sits at
                        // index 1 between charge and discharge. Inserting a setting before it
                        // would move the target.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                        SendPack pack = communication.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSettingPack.Configs.Add(dischargeCurrentSetting);
            list.Add(currentSettingPack);

            //地址设置
            SystemSettingPack numSettingPack = new SystemSettingPack(BmsInstance);
            numSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig BAT_NUM_Setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance);
            BAT_NUM_Setting.IsTextBox = true;
            BAT_NUM_Setting.CanWrite = true;
            // This setting has only a Write command, so its value can be sent but not read back
            // from this page.
            BAT_NUM_Setting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // The battery-number packet is built from the whole BMS, so the entered
                        // value must already be in the bound setting before the press.
                        SendPack pack = communication.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            numSettingPack.Configs.Add(BAT_NUM_Setting);
            list.Add(numSettingPack);


            //启动电流门限
            SystemSettingPack currentLimitSetting = new SystemSettingPack(BmsInstance);
            currentLimitSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startCurrentLimitSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
            // An item source is set even though the setting is shown as a text box.
            startCurrentLimitSetting.SetItemSource(1, 1, 350);
            startCurrentLimitSetting.CanWrite = true;
            startCurrentLimitSetting.IsTextBox = true;
            startCurrentLimitSetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Writes the start-up current threshold using the values held by the BMS.
                        SendPack pack = communication.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startCurrentLimitSetting.CanRead = true;
            // Reading the threshold queues a request packet; this command does not update the
            // displayed value, and any reply is handled elsewhere.
            startCurrentLimitSetting.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // The read request is built only from the selected pack, unlike the write,
                        // which receives the whole BMS.
                        SendPack gearPack = communication.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(gearPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentLimitSetting.Configs.Add(startCurrentLimitSetting);
            // Unlike the others, this setting is created with the key "0x99_0809" and a label from
            // GlobalMaster. The Write command below looks it up by that same key, so the two
            // strings must stay identical.
            SystemConfig gearLimitSetting = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
            gearLimitSetting.SetItemSource(5, 1, 100);
            // Shown as a check box, so its boolean value is what the Write command reads.
            gearLimitSetting.IsCheckBox = true;
            gearLimitSetting.CanWrite = true;
            // This command uses neither ConfigManager nor CommunicationLink; the packet comes from
            // this protocol's own ControlCommand.
            gearLimitSetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => { if (!taskManager.StopPolling(true)) return;

                        // A checked box sends ControlCategory.开限流 and an unchecked one sends
                        // ControlCategory.关限流, both aimed at the selected pack. The state is read
                        // inside the task, after polling has stopped.
                        SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.开限流 : ControlCategory.关限流, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });

                }
            });
            gearLimitSetting.CanRead = true;
            // The Read command sends no packet and does not pause polling; when connected, it only
            // sets DefaultStatus on the base class from a background task.
            gearLimitSetting.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(delegate
                    {
                        base.DefaultStatus = true;
                    });
                }
            });
            currentLimitSetting.Configs.Add(gearLimitSetting);
            list.Add(currentLimitSetting);

            //间歇充电
            SystemSettingPack intermitentChargeSetting = new SystemSettingPack(BmsInstance);
            intermitentChargeSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig intermitentChargeLimitSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
            // This setting is shown as a combo box, so its choices come from the item source set
            // on the next line instead of free text.
            intermitentChargeLimitSetting.IsComboBox = true;
            intermitentChargeLimitSetting.SetItemSource(75, 1, 96);
            intermitentChargeLimitSetting.CanWrite = true;
            intermitentChargeLimitSetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Sends the value chosen in the combo box through the
                        // capacity-release-percentage packet.
                        SendPack pack = communication.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            intermitentChargeSetting.Configs.Add(intermitentChargeLimitSetting);
            list.Add(intermitentChargeSetting);

            //电量信息
            SystemSettingPack batInfoSetting = new SystemSettingPack(base.BmsInstance);
            batInfoSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity fields have no commands of their own; they are read and written
            // together through the group-level Read and Write below.
            SystemConfig curMahSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance);
            curMahSetting.IsTextBox = true;
            batInfoSetting.Configs.Add(curMahSetting);
            SystemConfig fullCapacitySetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, base.BmsInstance);
            fullCapacitySetting.IsTextBox = true;
            batInfoSetting.Configs.Add(fullCapacitySetting);
            SystemConfig designCapacitySetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, base.BmsInstance);
            designCapacitySetting.IsTextBox = true;
            batInfoSetting.Configs.Add(designCapacitySetting);
            // HasRead and HasWrite turn on buttons for the whole group instead of for a single
            // setting.
            batInfoSetting.HasRead = true;
            batInfoSetting.HasWrite = true;
            batInfoSetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                //写 当前容量   总容量  设计容量
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => { if (!taskManager.StopPolling(true)) return;

                        // One packet carries all three capacity values taken from the BMS, so a
                        // single press writes all of them together.
                        SendPack pack = communication.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            batInfoSetting.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // A single request for the selected pack reads the three capacity values
                        // at once.
                        SendPack pack = communication.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            list.Add(batInfoSetting);

            //循环
            SystemSettingPack circleSetting = new SystemSettingPack(BmsInstance);
            circleSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig circleTimeSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
            // The cycle count is a text box with an item source, which gives a range for the
            // entry.
            circleTimeSetting.SetItemSource(0, 1, 65535);
            circleTimeSetting.IsTextBox = true;

            circleTimeSetting.CanWrite = true;
            circleTimeSetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The range check runs before any service is resolved or the connection is
                // checked, and the value is read by position: group 6 is the cycle group in this
                // list. For example, 300 passes, while -1 or 65535 makes the command return
                // without sending anything.
                if (!(bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)) return;
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> {if (!taskManager.StopPolling(true)) return;

                        // Sends the checked cycle count using the values held by the BMS.
                        SendPack pack = communication.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            circleSetting.Configs.Add(circleTimeSetting);
            list.Add(circleSetting);

            //产品信息
            SystemSettingPack productInfoSetting = new SystemSettingPack(BmsInstance);
            productInfoSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            SystemConfig curBMSProtocolVersionSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance);
            // IsText marks the value as text rather than a number, which fits product information.
            curBMSProtocolVersionSetting.IsText = true;
            curBMSProtocolVersionSetting.IsTextBox = true;
            curBMSProtocolVersionSetting.CanWrite = true;
            curBMSProtocolVersionSetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Writes the BMS product information taken from the BMS state.
                        SendPack pack = communication.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productInfoSetting.Configs.Add(curBMSProtocolVersionSetting);

            SystemConfig curPackProtocolVersionSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance);
            curPackProtocolVersionSetting.IsText = true;
            curPackProtocolVersionSetting.IsTextBox = true;
            curPackProtocolVersionSetting.CanWrite = true;
            curPackProtocolVersionSetting.CanWrite = true;
            curPackProtocolVersionSetting.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager confManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink communication = BootStrapper.Resolve<CommunicationLink>(confManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(()=> { if (!taskManager.StopPolling(true)) return;

                        // Writes the pack product information in the same way as the BMS entry
                        // above.
                        SendPack pack = communication.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productInfoSetting.Configs.Add(curPackProtocolVersionSetting);
            list.Add(productInfoSetting);
            // The caller receives the groups in the order they were added; the fixed indexes used
            // by the Reset and cycle commands rely on that order.
            return list;
        }
    }
}
