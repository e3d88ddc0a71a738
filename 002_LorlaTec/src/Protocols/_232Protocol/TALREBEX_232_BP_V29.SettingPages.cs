/*
 * Builds this protocol's settings page as an ordered list of titled groups, each holding setting
 * entries whose flags choose how an entry is shown and which commands it offers. Most commands
 * take the same path: resolve services at click time, do nothing unless the BMS is connected, then
 * on a background task pause polling, build one frame, queue it and resume polling. The
 * module-info group's Write instead stores a row in a local SQLite table. The last three hidden
 * groups build their frames inline and wait three seconds before resuming. Several commands read
 * entries by fixed SystemCfgs[group].Configs[entry] positions that match the order used here.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UnitsNet;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V29 : RS232Protocal
    {
        /// <summary>
        /// Builds a new collection on every call. Groups are added in this order: voltage 0,
        /// current 1, battery count 2, start-up current 3, intermittent charge 4, capacity 5, cycle
        /// count 6, product info 7, module info 8, cloud key 9, Bluetooth name 10, SSID 11, network
        /// 12. The hard-coded SystemCfgs indices in the commands below match these positions.
        /// Inserting, removing or reordering a group or an entry shifts which value those commands
        /// read and write.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack() {
            ObservableCollection<SystemSettingPack> settingPack = new ObservableCollection<SystemSettingPack>();
            #region 电压类
            // Both voltage entries are text boxes that offer only a calibration command, with no
            // read or write. They differ only in which link builder makes the frame.
            SystemSettingPack voltage = new SystemSettingPack(BmsInstance);
            voltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // The second constructor argument is 0 for every entry built with this overload. Every
            // entry here is tied to BmsInstance, the BMS this protocol object already holds.
            SystemConfig baseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            baseVoltage.IsTextBox = true;
            baseVoltage.CanCalibration=true;
            // No canExecute delegate is passed, so the command is never disabled. A click while
            // the BMS is disconnected simply does nothing and shows no message.
            baseVoltage.Calibration = new RelayCommand(() =>
            {
                // Services are resolved when the command runs, not when the page is built. The
                // link is looked up by the protocol name selected at that moment, so a later
                // change of protocol changes which link builds the frame.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // StopPolling, frame building and queuing all run on a task started here. This
                    // keeps them off the thread that raised the command.
                    Task.Factory.StartNew(() =>
                    {
                        // When StopPolling(true) returns false, the task ends without queuing
                        // anything and without calling ContinuePolling. ContinuePolling therefore
                        // only ever follows a successful stop. Every device command in this method
                        // keeps that pairing.
                        if (!taskManager.StopPolling(true)) return;

                        // The whole BMS object goes to the builder, so the value sent is chosen
                        // inside the link, not here.
                        SendPack send = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(send);

                        // Polling resumes as soon as the frame is queued, with no wait. The three
                        // module commands at the end of the method sleep three seconds first.
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            voltage.Configs.Add(baseVoltage);

            // Mirrors the base voltage entry step for step. Only the builder differs:
            // CalibrationTotalVoltage.
            SystemConfig totalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            totalVoltage.IsTextBox = true;
            totalVoltage.CanCalibration = true;
            totalVoltage.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack send = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            voltage.Configs.Add(totalVoltage);
            settingPack.Add(voltage);
            #endregion
            #region 电流校准
            // Entry order inside this group is charge 0, zero 1, discharge 2. The two Reset
            // commands depend on that order through SystemCfgs[1].Configs[0] and
            // SystemCfgs[1].Configs[2].
            SystemSettingPack current = new SystemSettingPack(BmsInstance);
            current.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            chargeCurrent.CanCalibration = true;
            chargeCurrent.IsTextBox = true;
            // Calibration sends whatever the charge-current entry holds. It does not change the
            // entry first.
            chargeCurrent.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack send = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // Reset differs from Calibration in one step. It zeroes the charge-current entry and
            // then calls the same CalibrationChargingCurrent builder.
            chargeCurrent.CanReset = true;
            chargeCurrent.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The zeroing runs only after StopPolling succeeded, so a failed stop
                        // leaves the entry unchanged. It writes through the BMS resolved at click
                        // time, at group 1 entry 0, which is chargeCurrent in the order built
                        // here.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack send = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            current.Configs.Add(chargeCurrent);
            // The zero-current entry has calibration only and no reset. Its frame comes from
            // CurrentZeroCalibration.
            SystemConfig zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zeroCurrent.IsTextBox = true;
            zeroCurrent.CanCalibration = true;
            zeroCurrent.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack send = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            current.Configs.Add(zeroCurrent);
            // Discharge current has the same calibrate-and-reset pair as charge current. Both of
            // its commands use CalibrationDisChargingCurrent.
            SystemConfig disChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            disChargeCurrent.CanCalibration = true;
            disChargeCurrent.IsTextBox = true;
            disChargeCurrent.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack send = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            disChargeCurrent.CanReset = true;
            // Zeroes group 1 entry 2, the discharge-current entry, before reusing the calibration
            // builder. As with charge reset, nothing changes if StopPolling fails.
            disChargeCurrent.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack send = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            current.Configs.Add(disChargeCurrent);
            settingPack.Add(current);
            #endregion
            #region 电池数量
            // A single write-only text entry. Its Write passes the whole BMS to
            // SetNumberOfBattery.
            SystemSettingPack bmsNum = new SystemSettingPack(BmsInstance);
            bmsNum.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig batNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            batNum.IsTextBox = true;
            batNum.CanWrite = true;
            batNum.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack send = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            bmsNum.Configs.Add(batNum);
            settingPack.Add(bmsNum);
            #endregion
            #region 启动电流
            SystemSettingPack startupCurrentSetting = new SystemSettingPack(BmsInstance);
            startupCurrentSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // Offers both Write and Read. Write passes the whole BMS to SetCurrentLimitParameters.
            // Read passes only bms.SelectPack to ReadCurrentLimitParameters.
            SystemConfig startupCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // Sets an item source on the entry. The same entry is also a text box.
            startupCurrent.SetItemSource(1, 1,350);
            startupCurrent.CanWrite = true;
            startupCurrent.IsTextBox = true;
            startupCurrent.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack send = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            startupCurrent.CanRead = true;
            startupCurrent.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // Read only queues the request frame and resumes polling. Nothing in this
                        // command stores a reply into the entry.
                        SendPack send = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            startupCurrentSetting.Configs.Add(startupCurrent);

            // Uses a different constructor: a key string, a label fetched through GlobalMaster,
            // and 0, with no BmsInstance. The Write command finds this entry again through
            // GlobalMaster.GetSystemConfig with the same key, so the two key strings must stay
            // identical.
            SystemConfig limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0);
            limitGear.SetItemSource(5, 1, 100);
            // A checkbox entry. Its boolean BValue is what Write turns into a command.
            limitGear.IsCheckBox = true;
            limitGear.CanWrite = true;
            // Resolves only the BMS and the TaskManager. The frame comes from this class's
            // ControlCommand, not from a CommunicationLink.
            limitGear.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        // BValue is read at send time, after polling has stopped. true queues
                        // LimitGearOn, false queues LimitGearOff, and both are addressed with
                        // bms.SelectPack.
                        SendPack send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LimitGearOn : ControlCategory.LimitGearOff, bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            limitGear.CanRead = true;
            // Read neither pauses polling nor queues a frame. When the BMS is connected it only
            // sets DefaultStatus to true on a background task.
            limitGear.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            }, false);
            startupCurrentSetting.Configs.Add(limitGear);
            settingPack.Add(startupCurrentSetting);
            #endregion
            #region 放电电量限制
            // One combo-box entry whose choices come from SetItemSource(75, 1, 96). It is
            // write-only, and its frame comes from SetCapacityReleasePercentage.
            SystemSettingPack intermitentChargeSetting = new SystemSettingPack(BmsInstance);
            intermitentChargeSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig intermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            intermitentChargeLimit.IsComboBox = true;
            intermitentChargeLimit.SetItemSource(75, 1, 96);
            intermitentChargeLimit.CanWrite = true;
            intermitentChargeLimit.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack send = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            intermitentChargeSetting.Configs.Add(intermitentChargeLimit);
            settingPack.Add(intermitentChargeSetting);
            #endregion
            #region 电量信息
            // The three capacity entries have no commands of their own. The group carries HasRead
            // and HasWrite with group-level Read and Write commands, so one command covers all
            // three entries.
            SystemSettingPack electricity = new SystemSettingPack(BmsInstance);
            electricity.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig remainCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remainCapacity.IsTextBox = true;
            electricity.Configs.Add(remainCapacity);
            SystemConfig fullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullCapacity.IsTextBox = true;
            electricity.Configs.Add(fullCapacity);
            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            electricity.Configs.Add(designCapacity);
            electricity.HasRead = true;
            electricity.HasWrite = true;
            // Write hands the whole BMS to SetPACKCapacityInfo, so the builder chooses which of
            // the three entries it sends.
            electricity.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack send = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // Read passes only bms.SelectPack to GetPACKCapacityInfo and, like the other reads,
            // stores nothing here.
            electricity.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack send = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            settingPack.Add(electricity);
            #endregion
            #region 充电次数
            SystemSettingPack setCycleNumber = new SystemSettingPack(BmsInstance);
            setCycleNumber.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // SetItemSource(0, 1, 0xFFFF) sets the entry's item source. The Write command below
            // makes its own range test before sending.
            SystemConfig cycleCount = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cycleCount.SetItemSource(0, 1, 0xFFFF);
            cycleCount.IsTextBox = true;
            cycleCount.CanWrite = true;
            // Only values from 0 to 65534 are sent. 0xFFFF itself and negatives are dropped
            // silently with no notice. The check reads [6][0], which is cycleCount only while the
            // cycle group stays seventh.
            cycleCount.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.SystemCfgs[6].Configs[0].SetValue < 0xFFFF && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    // The range test above runs before the connection test. An out-of-range value
                    // is therefore dropped even when the BMS is connected.
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;

                            // SetNumberOfCharges receives the whole BMS, not the value that was
                            // just checked.
                            SendPack send = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(send);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            }, false);
            setCycleNumber.Configs.Add(cycleCount);
            settingPack.Add(setCycleNumber);
            #endregion
            #region 产品信息
            // Two write-only text entries that are also marked IsText. They go to
            // SetBMSProductInformation and SetPACKProductInformation respectively.
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance);
            productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig bmsProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            bmsProductInfo.IsText = true;
            bmsProductInfo.IsTextBox = true;
            bmsProductInfo.CanWrite = true;
            bmsProductInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack send = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            productInfo.Configs.Add(bmsProductInfo);
            SystemConfig packProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            packProductInfo.IsText = true;
            packProductInfo.IsTextBox = true;
            packProductInfo.CanWrite = true;
            packProductInfo.CanWrite = true;
            packProductInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack send = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            productInfo.Configs.Add(packProductInfo);
            settingPack.Add(productInfo);

            #endregion
            #region 云密钥模组信息
            var sysConfig = BootStrapper.Resolve<ConfigManager>();
            // Hidden group whose entries sit in this order: status 0, MAC 1, firmware 2, license
            // 3, rssi 4, ssid 5, password 6. Write stores entries 1 to 6 only, so the status entry
            // is never saved.
            SystemSettingPack license = new SystemSettingPack(BmsInstance);
            license.IsHide = true;
            license.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            SystemConfig moduleStatus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            moduleStatus.IsText = true;
            moduleStatus.IsTextBox = true;
            license.Configs.Add(moduleStatus);
            SystemConfig macaddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            macaddress.IsText = true;
            macaddress.IsTextBox = true;
            license.Configs.Add(macaddress);
            SystemConfig firmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            firmwareVersion.IsText = true;
            firmwareVersion.IsTextBox = true;
            license.Configs.Add(firmwareVersion);
            SystemConfig moduleLicense = new SystemConfig("license", 0, BmsInstance);
            moduleLicense.IsText = true;
            moduleLicense.IsTextBox = true;
            license.Configs.Add(moduleLicense);
            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            license.Configs.Add(rssi);
            SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance);
            ssid.IsText = true;
            ssid.IsTextBox = true;
            license.Configs.Add(ssid);
            SystemConfig password = new SystemConfig("password", 0, BmsInstance);
            password.IsText = true;
            password.IsTextBox = true;
            license.Configs.Add(password);
            license.HasRead = true;
            license.HasWrite = true;
            // Read sends GetSpecialPara for the selected pack and does nothing else.
            license.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;

                        SendPack send = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // Write talks to the local database, not the device. It has no connection test and no
            // background task, so it runs on the thread that raised the command. Two statements
            // run in order: create the table if it is missing, then insert one row.
            license.Write = new RelayCommand(() =>
            {
                StringBuilder createTableSql = new StringBuilder();
                // IF NOT EXISTS leaves an existing table and its rows alone. Each click therefore
                // adds a row without resetting earlier ones, and Id numbers rows automatically.
                createTableSql.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                createTableSql.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                createTableSql.AppendLine("`date_time` DATE NOT NULL,");
                createTableSql.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`License` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                createTableSql.AppendLine("`Password` VARCHAR(80) NOT NULL");
                createTableSql.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(createTableSql.ToString());
                StringBuilder insertSql = new StringBuilder();
                insertSql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // Stores the current local time as quoted text with a 24-hour clock and seconds,
                // in the column declared DATE.
                insertSql.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // The values follow the column order of the INSERT, and they are read from
                // BmsInstance, not from a resolved BMS. A null value becomes null after EscapeSql,
                // and string concatenation turns it into "", so it is stored as '' and still meets
                // NOT NULL.
                insertSql.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                insertSql.AppendLine(");");
                // More than zero affected rows shows the success notice. Anything else shows the
                // fault notice. Both notices are shown directly, because this code is not running
                // inside a task.
                int affectedRows = SQLiteHelper.ExecuteNonQuery(insertSql.ToString());
                if (affectedRows > 0)
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3,Panuon.UI.Silver.MessageBoxIcon.Error);
            }, false);
            settingPack.Add(license);

            // Hidden group with a single module SN text entry at group 9 entry 0. Read queues
            // GetCloudKey for the selected pack. Write queues SetCloudKey with the whole BMS.
            SystemSettingPack cloudkey = new SystemSettingPack(BmsInstance);
            cloudkey.IsHide = true;
            cloudkey.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig moduleSn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            moduleSn.IsText = true;
            moduleSn.IsTextBox = true;
            cloudkey.Configs.Add(moduleSn);
            cloudkey.HasRead = true;
            cloudkey.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack send = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            cloudkey.HasWrite = true;
            cloudkey.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                        Task.Factory.StartNew(() =>
                        {
                            // The length test runs before polling is paused. A 13-character value
                            // passes and a 14-character value is refused with a notice. Because
                            // this code runs on a background task, the notice is posted to the UI
                            // thread through DispatcherHelper.
                            if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                            {
							DispatcherHelper.CheckBeginInvokeOnUI(() =>
							{
								Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
							});
                            return;
                            }
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    
                }
            }, false);

            settingPack.Add(cloudkey);

            // Hidden group with the name at group 10 entry 0 and rssi at entry 1. Its Read command
            // sends the typed name as the payload of the request frame.
            SystemSettingPack ForBlueToothName = new SystemSettingPack(BmsInstance);
            ForBlueToothName.IsHide = true;
            ForBlueToothName.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig bluetoothname = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            bluetoothname.IsText = true;
            bluetoothname.IsTextBox = true;
            ForBlueToothName.Configs.Add(bluetoothname);
            SystemConfig bluetoothRssi = new SystemConfig("rssi", 0, BmsInstance);
            bluetoothRssi.IsText = true;
            bluetoothRssi.IsTextBox = true;
            ForBlueToothName.Configs.Add(bluetoothRssi);

            ForBlueToothName.HasRead = true;
        ForBlueToothName.Read = new RelayCommand(() =>
        {
            BMS bms = BootStrapper.Resolve<BMS>();
            ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    // An empty or null name shows a prompt and stops before polling is paused.
                    if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        return;
                    }
                    if (!taskManager.StopPolling(true)) return;
                    // The frame is assembled here, not by the link. The payload is wrapped by
                    // GenB35CMD with sub-code 0x0F04, then by GenCommand with the BMS address and
                    // cmd. Cmd is stored beside the finished bytes.
                    SendPack sendPack = new SendPack();
                    byte cmd = 0x67;
                    string fieldValue = bms.SystemCfgs[10].Configs[0].SetStrValue;
                    byte[] payload = new byte[fieldValue.Length + 1];
                    // The payload is a length byte followed by the text. The name "ABC" gives
                    // {0x03, 0x41, 0x42, 0x43}. The cast keeps only the low 8 bits, so a
                    // 300-character value gets a length byte of 44 while all 300 bytes still
                    // follow.
                    payload[0] = (byte)fieldValue.Length;
                    // ASCII encoding yields one byte per char, so fieldBytes.Length equals
                    // fieldValue.Length and the copy fills the array exactly. Non-ASCII characters
                    // are sent as '?'.
                    byte[] fieldBytes = System.Text.Encoding.ASCII.GetBytes(fieldValue);
                    Array.Copy(fieldBytes, 0, payload, 1, fieldBytes.Length);
                    byte[] moduleCommand = GenB35CMD(payload, 0x0F04);
                    byte[] frame = GenCommand(moduleCommand, bms.Adr, cmd);
                    sendPack.Command = frame;
                    sendPack.Cmd = cmd;
                    taskManager.Transfer_Enqueue(sendPack);
                    // Polling stays paused for three seconds after the frame is queued. The sleep
                    // blocks the task's thread, not the UI thread.
                    Thread.Sleep(3000);
                    taskManager.ContinuePolling(true);
                });
            }
        }, false);
            settingPack.Add(ForBlueToothName);

            // Same layout and flow as the Bluetooth group. It reads group 11 entry 0 and uses
            // sub-code 0x0F05.
            SystemSettingPack ForSSID = new SystemSettingPack(BmsInstance);
            ForSSID.IsHide = true;
            ForSSID.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig ssidName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            ssidName.IsText = true;
            ssidName.IsTextBox = true;
            ForSSID.Configs.Add(ssidName);
            SystemConfig ssidRssi = new SystemConfig("rssi", 0, BmsInstance);
            ssidRssi.IsText = true;
            ssidRssi.IsTextBox = true;
            ForSSID.Configs.Add(ssidRssi);

            ForSSID.HasRead = true;
            ForSSID.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID shows a prompt and returns before polling is
                        // paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        string fieldValue = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] payload = new byte[fieldValue.Length + 1];
                        payload[0] = (byte)fieldValue.Length;
                        byte[] fieldBytes = System.Text.Encoding.ASCII.GetBytes(fieldValue);
                        Array.Copy(fieldBytes, 0, payload, 1, fieldBytes.Length);
                        byte[] moduleCommand = GenB35CMD(payload, 0x0F05);
                        byte[] frame = GenCommand(moduleCommand, bms.Adr, cmd);
                        sendPack.Command = frame;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            settingPack.Add(ForSSID);

            // The title is a literal, not a resource. The ssid and password sit at group 12
            // entries 0 and 1. The group offers only a Connect command.
            SystemSettingPack Network = new SystemSettingPack(BmsInstance);
            Network.IsHide = true;
            Network.Title = "Connect Network";
            SystemConfig connectSsid = new SystemConfig("ssid", 0, BmsInstance);
            connectSsid.IsText = true;
            connectSsid.IsTextBox = true;
            Network.Configs.Add(connectSsid);
            SystemConfig connectPassword = new SystemConfig("password", 0, BmsInstance);
            connectPassword.IsText = true;
            connectPassword.IsTextBox = true;
            Network.Configs.Add(connectPassword);
            Network.HasConnect = true;
            Network.Connect = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked before the password. When both are empty, only the
                        // SSID prompt appears.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }

                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        string ssidValue = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string passwordValue = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The buffer holds two length-prefixed fields. SSID "ab" with password
                        // "xyz" gives 7 bytes: {2, 'a', 'b', 3, 'x', 'y', 'z'}.
                        byte[] payload = new byte[ssidValue.Length + passwordValue.Length + 2];
                        payload[0] = (byte)ssidValue.Length;
                        byte[] ssidBytes = System.Text.Encoding.ASCII.GetBytes(ssidValue);
                        Array.Copy(ssidBytes, 0, payload, 1, ssidBytes.Length);
                        // The password's length byte goes straight after the SSID bytes, at offset
                        // ssidValue.Length + 1. Its text starts one byte later, at ssidValue.Length + 2.
                        payload[ssidValue.Length + 1] = (byte)passwordValue.Length;
                        byte[] passwordBytes = System.Text.Encoding.ASCII.GetBytes(passwordValue);
                        Array.Copy(passwordBytes, 0, payload, ssidValue.Length + 2, passwordBytes.Length);
                        // Wrapped with sub-code 0x0F03, then framed and queued like the other two
                        // module commands, including the three-second pause.
                        byte[] moduleCommand = GenB35CMD(payload, 0x0F03);
                        byte[] frame = GenCommand(moduleCommand, bms.Adr, cmd);
                        sendPack.Command = frame;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            settingPack.Add(Network);
            #endregion
            // The caller receives all thirteen groups, the hidden ones included.
            return settingPack;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a SQL string literal, so "ab'c"
        /// becomes "ab''c". No other character is changed, and null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

    }
}
