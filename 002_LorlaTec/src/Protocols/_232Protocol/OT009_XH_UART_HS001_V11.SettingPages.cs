/*
 * Builds this protocol's parameter page and system-settings page. The system page is an ordered
 * collection of setting groups whose buttons send commands to the connected BMS. Most handlers
 * follow one path: resolve the BMS, ConfigManager, TaskManager and the CommunicationLink
 * registered under the selected protocol name, check IsConnect, then on a background task pause
 * polling, enqueue one SendPack and resume polling. Several handlers read entered values back
 * through BMS.SystemCfgs by group and item position, so they depend on the order in which groups
 * and items are added here. The module-info Write stores entered values in a local SQLite table
 * instead of sending them.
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
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT009_XH_UART_HS001_V11 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the complete parameter collection first. That collection is
            // then handed to WithChargeCurrentProtect2, which returns the collection the page
            // shows.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// 系统设置
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are added in this order: voltage 0, current 1, battery number 2, current
            // limit 3, intermittent charge 4, capacity 5, cycle count 6, product info 7, module
            // info 8, module SN 9, Bluetooth name 10, SSID 11, network connect 12. The
            // SystemCfgs[n] lookups in the handlers below use these positions, so inserting or
            // reordering a group shifts them.
            ObservableCollection<SystemSettingPack> systemCollections = new ObservableCollection<SystemSettingPack>();

            #region 电压校准
            {
                // Both voltage items start with value 0 and are bound to BmsInstance. They differ
                // only in the link builder their Calibration command calls.
                SystemSettingPack voltageSettings = new SystemSettingPack(BmsInstance);
                voltageSettings.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

                SystemConfig batterys = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
                batterys.IsTextBox = true;
                batterys.CanCalibration = true;
                // Services are resolved when the button is pressed, not when the page is built, so
                // the link follows whatever protocol name ConfigManager holds at click time.
                batterys.Calibration = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    // When the BMS is not connected the command does nothing and shows no message.
                    if (bms_.IsConnect)
                    {
                        // StartNew lets the command return at once. The stop, enqueue and continue
                        // sequence runs on the task instead.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the task returns without queuing
                            // anything and without calling ContinuePolling.
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.CalibrationReferenceVoltage(bms_);
                            // The frame is queued only while polling is paused.
                            // ContinuePolling(true) follows right after queuing and does not wait
                            // for a reply.
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                voltageSettings.Configs.Add(batterys);

                // Same sequence as the reference-voltage item, using the total-voltage calibration
                // builder.
                SystemConfig total = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
                total.IsTextBox = true;
                total.CanCalibration = true;
                total.Calibration = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.CalibrationTotalVoltage(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                voltageSettings.Configs.Add(total);

                systemCollections.Add(voltageSettings);
            }
            #endregion


            #region 电流校准
            {
                SystemSettingPack currentSettings = new SystemSettingPack(BmsInstance);
                currentSettings.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

                // This is item 0 of group 1. The Reset handler below writes to that exact
                // position.
                SystemConfig chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
                chargeCurrent.CanCalibration = true;
                chargeCurrent.IsTextBox = true;
                chargeCurrent.Calibration = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.CalibrationChargingCurrent(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                chargeCurrent.CanReset = true;
                // Reset reuses the charging-current calibration builder instead of a separate
                // command.
                chargeCurrent.Reset = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The entered value of group 1, item 0 (this chargeCurrent entry) is
                            // forced to 0 before the same builder used by Calibration runs. The
                            // reset therefore goes out as a calibration with a zero entry.
                            bms_.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack send = link.CalibrationChargingCurrent(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                currentSettings.Configs.Add(chargeCurrent);

                // Item 1 of the current group. It has no Reset, only the zero-current calibration.
                SystemConfig zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
                zeroCurrent.IsTextBox = true;
                zeroCurrent.CanCalibration = true;
                zeroCurrent.Calibration = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.CurrentZeroCalibration(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                currentSettings.Configs.Add(zeroCurrent);

                // Item 2 of the current group, the position the discharge Reset writes to.
                SystemConfig dischargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
                dischargeCurrent.CanCalibration = true;
                dischargeCurrent.IsTextBox = true;
                dischargeCurrent.Calibration = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.CalibrationDisChargingCurrent(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                dischargeCurrent.CanReset = true;
                dischargeCurrent.Reset = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // Zeroes group 1, item 2 (this dischargeCurrent entry) before reusing
                            // the discharge calibration builder, mirroring the charge-current
                            // reset.
                            bms_.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack send = link.CalibrationDisChargingCurrent(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                currentSettings.Configs.Add(dischargeCurrent);
                systemCollections.Add(currentSettings);
            }
            #endregion

            #region B35 通讯设置
            {
                SystemSettingPack moduleSetting = new SystemSettingPack(BmsInstance);
                moduleSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

                // The only item of group 2. Write passes the whole BMS to SetNumberOfBattery.
                SystemConfig batteryNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
                batteryNum.IsTextBox = true;
                batteryNum.CanWrite = true;
                batteryNum.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.SetNumberOfBattery(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                moduleSetting.Configs.Add(batteryNum);
                systemCollections.Add(moduleSetting);
            }
            #endregion

            #region 充放电流限值
            {
                SystemSettingPack chargeCurrent = new SystemSettingPack(BmsInstance);
                chargeCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

                SystemConfig limit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
                // SetItemSource is given 1, 1, 350 for this text-box item. The same call appears
                // on other items with different bounds.
                limit.SetItemSource(1, 1, 350);
                limit.CanWrite = true;
                limit.IsTextBox = true;
                limit.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.SetCurrentLimitParameters(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                limit.CanRead = true;
                // Read passes only bms_.SelectPack to the builder, while Write passes the whole
                // BMS.
                limit.Read = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.ReadCurrentLimitParameters(bms_.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                chargeCurrent.Configs.Add(limit);

                // Unlike the other items, this one is built from a string key and GlobalMaster
                // text, with no BMS instance. The key "0x99_0809" is how the Write handler finds
                // it again through GlobalMaster.GetSystemConfig.
                SystemConfig DefaultLimitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
                DefaultLimitGear.SetItemSource(5, 1, 100);
                // As a check box its state is read through BValue, not SetValue.
                DefaultLimitGear.IsCheckBox = true;
                DefaultLimitGear.CanWrite = true;
                DefaultLimitGear.Write = new RelayCommand(() =>
                {
                    // Only the BMS and TaskManager are resolved here, because the frame comes from
                    // this protocol's own ControlCommand and not from a link.
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // A checked box sends B35_Current_Limit_Restore and an unchecked one
                            // sends B35_Current_Limit_Default. Both go to the selected pack.
                            SendPack send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.B35_Current_Limit_Restore : ControlCategory.B35_Current_Limit_Default, bms_.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                DefaultLimitGear.CanRead = true;
                // Read sends nothing and does not pause polling.
                DefaultLimitGear.Read = new RelayCommand(() =>
                {
                    if (BootStrapper.Resolve<BMS>().IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Sets DefaultStatus to true on a background task. Whatever acts on
                            // that flag lives elsewhere in the class.
                            DefaultStatus = true;
                        });
                    }
                });

                chargeCurrent.Configs.Add(DefaultLimitGear);
                systemCollections.Add(chargeCurrent);
            }
            #endregion

            #region 间歇充电
            {
                SystemSettingPack chargeCurrent = new SystemSettingPack(BmsInstance);
                chargeCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

                SystemConfig limit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
                // Shown as a combo box fed from SetItemSource(75, 1, 96), unlike the text boxes
                // used elsewhere.
                limit.IsComboBox = true;
                limit.SetItemSource(75, 1, 96);
                limit.CanWrite = true;
                limit.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // SetCapacityReleasePercentage takes the whole BMS, so the value sent
                            // comes from the state built in that method.
                            SendPack send = link.SetCapacityReleasePercentage(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                chargeCurrent.Configs.Add(limit);
                systemCollections.Add(chargeCurrent);
            }
            #endregion

            #region 电量相关
            {
                SystemSettingPack power = new SystemSettingPack(BmsInstance);
                power.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

                // The three capacity items have no commands of their own. Reading and writing are
                // done for the whole group through HasRead/HasWrite and the group's Read and Write
                // commands.
                SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
                remainingCapacity.IsTextBox = true;
                power.Configs.Add(remainingCapacity);

                SystemConfig fullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
                fullCapacity.IsTextBox = true;
                power.Configs.Add(fullCapacity);

                SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
                designCapacity.IsTextBox = true;
                power.Configs.Add(designCapacity);

                power.HasRead = true;
                power.HasWrite = true;

                // Writes all three capacity values in one frame built by SetPACKCapacityInfo.
                power.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.SetPACKCapacityInfo(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                // Reads capacity for the selected pack only.
                power.Read = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.GetPACKCapacityInfo(bms_.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });

                systemCollections.Add(power);
            }
            #endregion

            #region 循环次数 计数调整
            {
                SystemSettingPack durchSettings = new SystemSettingPack(BmsInstance);
                durchSettings.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

                SystemConfig circleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
                // The item source runs up to 65535, but the Write handler below accepts a narrower
                // range.
                circleTimes.SetItemSource(0, 1, 65535);
                circleTimes.IsTextBox = true;
                circleTimes.CanWrite = true;
                circleTimes.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    // Only 0 through 65534 pass. 65535 or a negative value makes the command do
                    // nothing and show nothing. The check reads group 6, item 0 (the circleTimes
                    // entry) and runs before the connection check.
                    if (bms_.SystemCfgs[6].Configs[0].SetValue < 65535 && bms_.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms_.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                SendPack send = link.SetNumberOfCharges(bms_);
                                taskManager.Transfer_Enqueue(send);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }
                });
                durchSettings.Configs.Add(circleTimes);
                systemCollections.Add(durchSettings);
            }
            #endregion

            #region 产品型号
            {
                SystemSettingPack productInfo = new SystemSettingPack(BmsInstance);
                productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

                // Marked as text (IsText) so the entry is handled as a string. Write sends it
                // through SetBMSProductInformation.
                SystemConfig BSM_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
                BSM_ProductInfo.IsText = true;
                BSM_ProductInfo.IsTextBox = true;
                BSM_ProductInfo.CanWrite = true;
                BSM_ProductInfo.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.SetBMSProductInformation(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });

                productInfo.Configs.Add(BSM_ProductInfo);

                // Same setup as the BMS product info, but written through
                // SetPACKProductInformation.
                SystemConfig PACE_ProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
                PACE_ProductInfo.IsText = true;
                PACE_ProductInfo.IsTextBox = true;
                PACE_ProductInfo.CanWrite = true;
                PACE_ProductInfo.CanWrite = true;
                PACE_ProductInfo.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            SendPack send = link.SetPACKProductInformation(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                productInfo.Configs.Add(PACE_ProductInfo);

                systemCollections.Add(productInfo);

                var cm_ = BootStrapper.Resolve<ConfigManager>();

                // A hidden group. Its item order matters: 0 status, 1 MAC, 2 firmware, 3 license,
                // 4 rssi, 5 ssid, 6 password. The Write handler stores items 1 through 6 by
                // position.
                SystemSettingPack moduleinfo = new SystemSettingPack(BmsInstance);
                moduleinfo.IsHide = true;
                moduleinfo.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");


                SystemConfig ModuleCurrentStatus = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
                ModuleCurrentStatus.IsText = true;
                ModuleCurrentStatus.IsTextBox = true;
                moduleinfo.Configs.Add(ModuleCurrentStatus);

                SystemConfig MACAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
                MACAddress.IsText = true;
                MACAddress.IsTextBox = true;
                moduleinfo.Configs.Add(MACAddress);

                SystemConfig FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
                FirmwareVersion.IsText = true;
                FirmwareVersion.IsTextBox = true;
                moduleinfo.Configs.Add(FirmwareVersion);

                SystemConfig license = new SystemConfig("license", 0, BmsInstance);
                license.IsText = true;
                license.IsTextBox = true;
                moduleinfo.Configs.Add(license);

                SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance);
                rssi.IsText = true;
                rssi.IsTextBox = true;
                moduleinfo.Configs.Add(rssi);

                SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance);
                ssid.IsText = true;
                ssid.IsTextBox = true;
                moduleinfo.Configs.Add(ssid);

                SystemConfig password = new SystemConfig("password", 0, BmsInstance);
                password.IsText = true;
                password.IsTextBox = true;
                moduleinfo.Configs.Add(password);

                moduleinfo.HasRead = true;
                moduleinfo.HasWrite = true;
                moduleinfo.Read = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;

                            // Reads for the selected pack through GetSpecialPara.
                            SendPack send = link.GetSpecialPara(bms_.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                // This Write talks to no device and needs no connection. It runs directly in the
                // command, not on a background task, and saves the entered module values as a new
                // database row.
                moduleinfo.Write = new RelayCommand(() =>
                {
                    StringBuilder newtext = new StringBuilder();
                    // CREATE TABLE IF NOT EXISTS lets every click run this safely against an
                    // existing table. Only the first click creates it.
                    newtext.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                    newtext.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                    newtext.AppendLine("`date_time` DATE NOT NULL,");
                    newtext.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                    newtext.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                    newtext.AppendLine("`License` VARCHAR(80) NOT NULL,");
                    newtext.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                    newtext.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                    newtext.AppendLine("`Password` VARCHAR(80) NOT NULL");
                    newtext.AppendLine(");");
                    // The result of the CREATE statement is not checked. Success is judged only by
                    // the insert below.
                    SQLiteHelper.ExecuteNonQuery(newtext.ToString());

                    StringBuilder text = new StringBuilder();
                    // The value order below must match this column list: timestamp, then items 1
                    // to 6 of group 8. Item 0, the current status, is not stored.
                    text.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                    // Local time formatted as yyyy-MM-dd HH:mm:ss and placed inside single quotes.
                    text.AppendLine($"'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',");
                    // Each value goes through EscapeSqlText before it is placed between quotes.
                    // The values come from this.BmsInstance, not from a resolved BMS.
                    text.AppendLine($"'{EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                    text.AppendLine($"'{EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                    text.AppendLine($"'{EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                    text.AppendLine($"'{EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                    text.AppendLine($"'{EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                    text.AppendLine($"'{EscapeSqlText(this.BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                    text.AppendLine(");");
                    // Any positive row count counts as success. Zero rows shows the Fault notice
                    // instead.
                    if (SQLiteHelper.ExecuteNonQuery(text.ToString()) > 0)
                    {
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                    }
                    else
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                });

                // The group's Connect button is relabelled "Reset". It sends a Wi-Fi disable
                // control command instead of connecting.
                moduleinfo.HasConnect = true;
                moduleinfo.ConnectTitle = "Reset";
                moduleinfo.Connect = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;

                            // B35_Wifi_Disable goes to the selected pack through the link's
                            // ControlCommand.
                            SendPack send = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms_.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });

                systemCollections.Add(moduleinfo);





                // A hidden group with a single text item, read through GetCloudKey and written
                // through SetCloudKey.
                SystemSettingPack modulesn = new SystemSettingPack(BmsInstance);
                modulesn.IsHide = true;
                modulesn.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");


                SystemConfig modulesn_ = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
                modulesn_.IsText = true;
                modulesn_.IsTextBox = true;
                modulesn.Configs.Add(modulesn_);


                modulesn.HasRead = true;
                modulesn.Read = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;

                            // Reads for the selected pack.
                            SendPack send = link.GetCloudKey(bms_.SelectPack);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });

                modulesn.HasWrite = true;
                modulesn.Write = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);

                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The group 9, item 0 entry may be at most 13 characters. A
                            // 14-character value is rejected, while 13 passes.
                            if (bms_.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                            {
                                // The check runs on the background task, so the notice is
                                // marshalled to the UI thread through DispatcherHelper.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("LengthErr")}", Model.ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                // Returns before StopPolling, so a rejected value leaves polling
                                // untouched.
                                return;
                            }
                            if (!taskManager.StopPolling(true))
                                return;

                            SendPack send = link.SetCloudKey(bms_);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                systemCollections.Add(modulesn);






                // A hidden group: item 0 is the name the user types and item 1 is labelled rssi.
                // Its Read sends the typed name to the device.
                SystemSettingPack blueToothName = new SystemSettingPack(BmsInstance);
                blueToothName.IsHide = true;
                blueToothName.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");


                SystemConfig bluetoolName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
                bluetoolName.IsText = true;
                bluetoolName.IsTextBox = true;
                blueToothName.Configs.Add(bluetoolName);

                SystemConfig bluetoolrssi = new SystemConfig("rssi", 0, BmsInstance);
                bluetoolrssi.IsText = true;
                bluetoolrssi.IsTextBox = true;
                blueToothName.Configs.Add(bluetoolrssi);

                blueToothName.HasRead = true;
                blueToothName.Read = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // A null or empty name shows a "please input" notice on the UI thread
                            // and returns before polling is paused.
                            if (string.IsNullOrEmpty(bms_.SystemCfgs[10].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}", ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;
                            // Unlike most handlers, this frame is assembled here instead of by a
                            // link builder.
                            SendPack send = new SendPack();
                            byte cmd = 0x67;
                            string str = bms_.SystemCfgs[10].Configs[0].SetStrValue;
                            // Payload layout is one length byte followed by the name's bytes. For
                            // "AB" the payload is 0x02, 0x41, 0x42, three bytes in total.
                            byte[] cmdSend = new byte[str.Length + 1];
                            // The (byte) cast keeps only the low 8 bits of the length, so 256
                            // characters would be sent as length 0.
                            cmdSend[0] = (byte)str.Length;
                            // ASCII encoding gives one byte per character. Characters outside
                            // ASCII are replaced with '?', so the byte count still matches the
                            // length byte for ordinary text.
                            byte[] cmds = Encoding.ASCII.GetBytes(str);
                            Array.Copy(cmds, 0, cmdSend, 1, cmds.Length);
                            // GenB35CMD wraps the payload with 0x0F04. GenCommand then adds the
                            // BMS address and command byte 0x67 to produce the final buffer.
                            byte[] newdata = GenB35CMD(cmdSend, 0x0F04);
                            byte[] buffer = GenCommand(newdata, bms_.Adr, cmd);
                            send.Command = buffer;
                            // Cmd is set alongside Command so the SendPack carries the command
                            // byte as well as the raw frame.
                            send.Cmd = cmd;
                            taskManager.Transfer_Enqueue(send);
                            // The task sleeps 3000 ms after queuing, so polling stays paused for
                            // at least three seconds before it resumes.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                systemCollections.Add(blueToothName);

                // A hidden group like the Bluetooth one, reading group 11 and using 0x0F05 where
                // the Bluetooth read uses 0x0F04.
                SystemSettingPack ssidName = new SystemSettingPack(BmsInstance);
                ssidName.IsHide = true;
                ssidName.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");


                SystemConfig ssid1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
                ssid1.IsText = true;
                ssid1.IsTextBox = true;
                ssidName.Configs.Add(ssid1);

                SystemConfig ssid1rssi = new SystemConfig("rssi", 0, BmsInstance);
                ssid1rssi.IsText = true;
                ssid1rssi.IsTextBox = true;
                ssidName.Configs.Add(ssid1rssi);

                ssidName.HasRead = true;
                ssidName.Read = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Same empty check as the Bluetooth read, applied to the SSID entry in
                            // group 11, item 0.
                            if (string.IsNullOrEmpty(bms_.SystemCfgs[11].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}{ResourceManager.Current.GetStringResourceByKey("SSID")}", ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;
                            SendPack send = new SendPack();
                            byte cmd = 0x67;
                            string str = bms_.SystemCfgs[11].Configs[0].SetStrValue;
                            // Same layout as the Bluetooth payload: a length byte, then the ASCII
                            // bytes of the SSID.
                            byte[] cmdSend = new byte[str.Length + 1];
                            cmdSend[0] = (byte)str.Length;
                            byte[] cmds = Encoding.ASCII.GetBytes(str);
                            Array.Copy(cmds, 0, cmdSend, 1, cmds.Length);
                            // 0x0F05 is the only value that differs from the Bluetooth frame. The
                            // command byte stays 0x67.
                            byte[] newdata = GenB35CMD(cmdSend, 0x0F05);
                            byte[] buffer = GenCommand(newdata, bms_.Adr, cmd);
                            send.Command = buffer;
                            send.Cmd = cmd;
                            taskManager.Transfer_Enqueue(send);
                            // Same three-second hold as the Bluetooth read before polling resumes.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                systemCollections.Add(ssidName);

                // A hidden group whose title is a fixed string, not a resource key. It uses the
                // Connect button instead of Read/Write.
                SystemSettingPack newnet = new SystemSettingPack(BmsInstance);
                newnet.IsHide = true;
                newnet.Title = "Connect Network";

                SystemConfig ssid2 = new SystemConfig("ssid", 0, BmsInstance);
                ssid2.IsText = true;
                ssid2.IsTextBox = true;
                newnet.Configs.Add(ssid2);

                SystemConfig passworld2 = new SystemConfig("password", 0, BmsInstance);
                passworld2.IsText = true;
                passworld2.IsTextBox = true;
                newnet.Configs.Add(passworld2);

                newnet.HasConnect = true;
                newnet.Connect = new RelayCommand(() =>
                {
                    var bms_ = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms_.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The SSID is checked first, then the password. Each missing value
                            // shows its own notice, and nothing is sent.
                            if (string.IsNullOrEmpty(bms_.SystemCfgs[12].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (string.IsNullOrEmpty(bms_.SystemCfgs[12].Configs[1].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;
                            SendPack send = new SendPack();
                            byte cmd = 0x67;
                            string ssid = bms_.SystemCfgs[12].Configs[0].SetStrValue;
                            string passworld = bms_.SystemCfgs[12].Configs[1].SetStrValue;
                            // Two length-prefixed fields back to back. For ssid "ab" and password
                            // "xyz" the array has 2 + 3 + 2 = 7 bytes: 2, 'a', 'b', 3, 'x', 'y',
                            // 'z'.
                            byte[] cmdSend = new byte[ssid.Length + passworld.Length + 2];
                            cmdSend[0] = (byte)ssid.Length;
                            byte[] cmds_ssid = Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(cmds_ssid, 0, cmdSend, 1, cmds_ssid.Length);
                            // The password length sits right after the SSID bytes, at index
                            // ssid.Length + 1. That is index 3 in the example.
                            cmdSend[ssid.Length + 1] = (byte)passworld.Length;
                            byte[] cmds_passworld = Encoding.ASCII.GetBytes(passworld);
                            // Password bytes start at ssid.Length + 2, which is index 4 in the
                            // example.
                            Array.Copy(cmds_passworld, 0, cmdSend, ssid.Length + 2, cmds_passworld.Length);
                            // The combined SSID and password payload is wrapped with 0x0F03, then
                            // framed with the address and 0x67 like the two reads above.
                            byte[] newdata = GenB35CMD(cmdSend, 0x0F03);
                            byte[] buffer = GenCommand(newdata, bms_.Adr, cmd);
                            send.Command = buffer;
                            send.Cmd = cmd;
                            taskManager.Transfer_Enqueue(send);
                            // Polling stays paused for three seconds after the credentials are
                            // queued.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                systemCollections.Add(newnet);
            } 
            #endregion

            // A new collection is built on each call, so each call gets its own SystemConfig
            // objects and commands.
            return systemCollections;
        }

        /// <summary>
        /// Returns an empty string for null, so the caller always gets a string to place between
        /// quotes. Otherwise each single quote is doubled, so it's becomes it''s and the value
        /// stays inside its SQL string literal.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
