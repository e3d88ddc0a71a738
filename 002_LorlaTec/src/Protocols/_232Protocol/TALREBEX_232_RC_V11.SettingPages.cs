/*
 * Builds the setting groups this RS-232 protocol shows on its parameter and system pages, and
 * wires each group's calibrate, reset, read, write and connect buttons to commands. Most commands
 * follow one path: resolve the shared BMS, ConfigManager and TaskManager from the container, pick
 * the CommunicationLink registered under the selected protocol name, and, only while the BMS is
 * connected, pause polling on a background task, queue one SendPack and resume polling. The hidden
 * (RC) module groups near the end build some of their packets here with GenB35CMD and GenCommand.
 * The module-info write stores the entered values in a local SQLite table instead of sending them.
 * Several handlers read user input back through bms.SystemCfgs by position, so the order in which
 * groups and configs are added is part of how the code works.
 */
using Autofac;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RC_V11 : Abstract.RS232Protocal
    {
        /// <summary>
        /// 参数页：0xCA、0xCC、0xC8（与 0xD5、0xD7 末尾）应答的值（BmsCfgs[4]~[6]），过流保护 2~4（[7]~[9]）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The list built by the base class is passed through WithRCGroups with the flag set to
            // true. Whatever WithRCGroups returns is what callers of this override receive.
            return WithRCGroups(base.GenSettingPack(), true);
        }

        /// <summary>
        /// Adds thirteen groups in a fixed order: 0 baseVoltage, 1 current, 2 BmsSetting, 3
        /// ChargingCurrentLimiting, 4 IntermittentCharge, 5 PackCapacityInfo, 6 CycleCount, 7
        /// BMSProductInformation, 8 B35ModuleInfo, 9 B35ModuleSN, 10 ForBlueToothName, 11 ForSSID,
        /// 12 ConnectNetwork. Handlers below index SystemCfgs[1], [6] and [8] to [12] by these
        /// positions. Inserting, removing or reordering a group shifts every later index and makes
        /// those handlers read the wrong fields.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are added to this collection one by one, and the order of the Add calls sets
            // the indexes listed above.
            var systemCfgs = new ObservableCollection<SystemSettingPack>();
            var baseVoltage = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };

            // Each SystemConfig here takes a title looked up from resources, an initial value of 0
            // and the BMS instance. Setting CanCalibration together with a Calibration command
            // gives the entry its calibrate action.
            var baseVoltageInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the button is pressed, not when the page is
                    // built. The command therefore uses whichever link is registered under
                    // config.SelectedProtocolName at that moment.
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    // When the BMS is not connected the press does nothing and shows no message.
                    // The work itself runs on a thread-pool task, so the UI thread is not held
                    // while polling stops.
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            // StopPolling(true) must succeed before anything is queued. If it
                            // returns false, the task returns without queuing a packet and without
                            // calling ContinuePolling.
                            if (!taskManager.StopPolling(true)) return;
                            // The link builds the packet and is given the whole bms object, not
                            // just this entry's value.
                            var sp1 = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            // Polling resumes as soon as the packet is queued. The transfer is not
                            // awaited here, and no result is reported back to this entry.
                            taskManager.ContinuePolling(true);
                        });
                })
            };
            // The total-voltage entry uses the same pause, queue and resume sequence as the
            // base-voltage entry; only the link method differs (CalibrationTotalVoltage).
            var totalVoltageInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var sp1 = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                })
            };


            // The entry order here is base voltage at Configs[0] and total voltage at Configs[1].
            baseVoltage.Configs.Add(baseVoltageInfo);
            baseVoltage.Configs.Add(totalVoltageInfo);

            systemCfgs.Add(baseVoltage);

            #region 电流设置

            // Current group, index 1. Its two reset handlers address its entries through
            // SystemCfgs[1] by position.
            var current = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };

            // The charging-current entry has both a calibrate and a reset command, and both send a
            // CalibrationChargingCurrent packet.
            var chargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var sp1 = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                                {
                                    var bms = BootStrapper.Resolve<BMS>();
                                    var config = BootStrapper.Resolve<ConfigManager>();
                                    var taskManager = BootStrapper.Resolve<TaskManager>();
                                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                                    if (bms.IsConnect)
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            if (!taskManager.StopPolling(true)) return;
                                            // Reset first writes 0 into SystemCfgs[1].Configs[0],
                                            // which is chargingCurrent by the Add order below, and
                                            // then builds the same packet as the calibrate button.
                                            // The write happens on the task thread after polling
                                            // has been paused.
                                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                            var sp1 = link.CalibrationChargingCurrent(bms);
                                            taskManager.Transfer_Enqueue(sp1);
                                            taskManager.ContinuePolling(true);
                                        });
                                })

            };

            // The zero-current entry only calibrates. It sits between the two current entries, and
            // this position sets the indexes the reset handlers use.
            var zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Uses CurrentZeroCalibration. Unlike the charge and discharge
                            // entries, no value is reset first.
                            var sp1 = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                })
            };

            // The discharge-current entry mirrors the charging entry: it calibrates with
            // CalibrationDisChargingCurrent and resets by zeroing its own value first.
            var disChargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var sp1 = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Index 2 is disChargingCurrent because zeroCurrent occupies index 1
                            // in this group.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var sp1 = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                })


            };


            // This Add order fixes Configs indexes 0, 1 and 2. If zeroCurrent were moved, the two
            // reset handlers above would zero the wrong entry before sending.
            current.Configs.Add(chargingCurrent);
            current.Configs.Add(zeroCurrent);
            current.Configs.Add(disChargingCurrent);

            systemCfgs.Add(current);
            #endregion

            #region BMS设置

            var BmsSetting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };

            // Cell-count entry in group 2. It only has a write command, which sends
            // SetNumberOfBattery.
            var cellNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            var sp1 = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                })
            };

            BmsSetting.Configs.Add(cellNum);

            systemCfgs.Add(BmsSetting);
            #endregion

            #region 充电限流
            var ChargingCurrentLimiting = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            // limit1 is set up with separate property assignments instead of an object
            // initializer. Unlike the entries above, it has both read and write commands.
            var limit1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            limit1.SetItemSource(1, 1, 350);
            limit1.CanWrite = true;
            limit1.IsTextBox = true;
            limit1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Write hands the whole bms to SetCurrentLimitParameters.
                        var sp1 = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });

            });
            limit1.CanRead = true;
            limit1.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read builds its request from bms.SelectPack alone, while Write above
                        // hands over the whole bms.
                        SendPack sp1 = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });
            });

            ChargingCurrentLimiting.Configs.Add(limit1);

            // This entry uses a different constructor: a key string, a title from GlobalMaster and
            // 0, with no BmsInstance. The Write handler looks up the same key through
            // GlobalMaster.GetSystemConfig, so the two "0x99_0809" strings must stay identical.
            var limit2 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limit2.SetItemSource(5, 1, 100);
            limit2.IsCheckBox = true;
            limit2.CanWrite = true;
            limit2.Write = new RelayCommand(() =>
             {
                 // Only BMS and TaskManager are resolved. The packet comes from this class's
                 // ControlCommand, so no ConfigManager or link is needed.
                 var bms = BootStrapper.Resolve<BMS>();

                 var taskManager = BootStrapper.Resolve<TaskManager>();

                 if (bms.IsConnect)
                     System.Threading.Tasks.Task.Factory.StartNew(() =>
                     {
                         if (!taskManager.StopPolling(true)) return;
                         // The checkbox state decides the command. BValue true sends
                         // OpenCurrentLimit and false sends CloseCurrentLimit, both for the
                         // selected pack.
                         var sp1 = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? Interface.ControlCategory.OpenCurrentLimit : Interface.ControlCategory.CloseCurrentLimit, bms.SelectPack);
                         taskManager.Transfer_Enqueue(sp1);
                         taskManager.ContinuePolling(true);
                     });
             });
            limit2.CanRead = true;
            limit2.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Read sends no packet and does not stop or resume polling. It only sets
                        // DefaultStatus to true on a background task, and only while connected.
                        this.DefaultStatus = true;
                    });
            });

            ChargingCurrentLimiting.Configs.Add(limit2);

            systemCfgs.Add(ChargingCurrentLimiting);
            #endregion

            #region 回容比例
            // Group 4. Its single combo-box entry is written with SetCapacityReleasePercentage.
            var IntermittentCharge = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            // This is the only combo box in the file. Its choices come from the SetItemSource call
            // on the next line.
            var intermittentCharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance) { IsComboBox = true };
            intermittentCharge.SetItemSource(75, 1, 96);
            intermittentCharge.CanWrite = true;
            intermittentCharge.Write = new RelayCommand(() =>
            {

                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Write hands the whole bms to the link. This entry has no read command.
                        var sp1 = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });


            });

            IntermittentCharge.Configs.Add(intermittentCharge);

            systemCfgs.Add(IntermittentCharge);

            #endregion

            #region PACK容量信息
            // Group 5. It holds three capacity text fields, and its read and write commands are
            // set on the group, not on the individual entries.
            var PackCapacityInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };

            var x10D09 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };

            var x10D0A = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };

            var x10D0B = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };

            PackCapacityInfo.Configs.Add(x10D09);

            PackCapacityInfo.Configs.Add(x10D0A);

            PackCapacityInfo.Configs.Add(x10D0B);

            // HasRead and HasWrite are turned on here, together with the group-level Read and
            // Write commands below.
            PackCapacityInfo.HasRead = true;
            PackCapacityInfo.HasWrite = true;
            PackCapacityInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // One SetPACKCapacityInfo packet is built from the whole bms for all three
                        // fields.
                        var sp1 = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });
            });
            PackCapacityInfo.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The read request is built from bms.SelectPack, the same way as the other
                        // read commands.
                        var sp1 = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });
            });

            systemCfgs.Add(PackCapacityInfo);

            #endregion

            #region 计循环次数         
            // Group 6. The write handler below reads its only entry as SystemCfgs[6].Configs[0].
            var CycleCount = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };

            var limit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            limit.SetItemSource(0, 1, 65535);
            limit.IsTextBox = true;
            limit.CanWrite = true;
            limit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // This range check runs before any service is resolved. Values 0 through 65534
                // pass. A value of 65535 or a negative value makes the press do nothing and shows
                // no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {

                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // SetNumberOfCharges is given the whole bms once the range check has
                            // passed.
                            var sp1 = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                }


            });

            CycleCount.Configs.Add(limit);

            systemCfgs.Add(CycleCount);
            #endregion

            #region BMS产品信息 

            // Group 7 holds two text entries. Each has its own write command and no read command.
            var BMSProductInformation = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };

            var x2A09 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance) 
            { 
                IsText = true, 
                IsTextBox = true, 
                CanWrite = true,
                Write = new RelayCommand(() =>
                 {
                     var bms = BootStrapper.Resolve<BMS>();
                     var config = BootStrapper.Resolve<ConfigManager>();
                     var taskManager = BootStrapper.Resolve<TaskManager>();
                     var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                     if (bms.IsConnect)
                         System.Threading.Tasks.Task.Factory.StartNew(() =>
                         {
                             if (!taskManager.StopPolling(true)) return;
                             // Sends SetBMSProductInformation for the first entry.
                             var sp1 = link.SetBMSProductInformation(bms);
                             taskManager.Transfer_Enqueue(sp1);
                             taskManager.ContinuePolling(true);
                         });
                 })
            };

            BMSProductInformation.Configs.Add(x2A09);

            var PACEProductInformation = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance) 
            { 
                IsText = true, 
                IsTextBox = true, 
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Sends SetPACKProductInformation for the second entry.
                            var sp1 = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(sp1);
                            taskManager.ContinuePolling(true);
                        });
                })
            };

            BMSProductInformation.Configs.Add(PACEProductInformation);

            systemCfgs.Add(BMSProductInformation);

            #endregion
            
            BootStrapper.Resolve<ConfigManager>();
          

            #region (RC)模组版本信息
            // IsHide is set on this group and on each of the (RC) groups after it. Their entries
            // are read and written as strings through SetStrValue.
            var B35ModuleInfo = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
            };
            // The Write handler below maps Configs[1] to MacAddress, [2] to FirmwareVersion, [3]
            // to License, [4] to rssi, [5] to ssid and [6] to Password. Configs[0] (x2C09) is
            // never stored, so adding or reordering entries here changes which column each value
            // lands in.
            var x2C09 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleInfo.Configs.Add(x2C09);

            var MACAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleInfo.Configs.Add(MACAddress);

            var FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleInfo.Configs.Add(FirmwareVersion);

            // The titles license, rssi, ssid and password are literal strings, not resource keys,
            // so they are not translated.
            var license = new SystemConfig("license", 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleInfo.Configs.Add(license);

            var x2C0E = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleInfo.Configs.Add(x2C0E);

            var x2C0F = new SystemConfig("ssid", 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleInfo.Configs.Add(x2C0F);

            var x2C10 = new SystemConfig("password", 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleInfo.Configs.Add(x2C10);

            B35ModuleInfo.HasRead = true;
            B35ModuleInfo.HasWrite = true;
            B35ModuleInfo.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read sends GetSpecialPara for the selected pack through the usual pause,
                        // queue and resume sequence.
                        var sp1 = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });
            });
            // Write sends nothing to the BMS and does not check the connection. It runs on the
            // thread that invokes the command, makes sure ModelTestInfoTable exists, inserts one
            // row built from the entered values, and reports the outcome with a notice.
            B35ModuleInfo.Write = new RelayCommand(() =>
            {
                StringBuilder createSQL1 = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS lets this statement run on every press without
                // failing once the table already exists.
                createSQL1.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                createSQL1.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                createSQL1.AppendLine("`date_time` DATE NOT NULL,");
                createSQL1.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                createSQL1.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                createSQL1.AppendLine("`License` VARCHAR(80) NOT NULL,");
                createSQL1.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                createSQL1.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                createSQL1.AppendLine("`Password` VARCHAR(80) NOT NULL");
                createSQL1.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(createSQL1.ToString());


                StringBuilder insertSQL = new StringBuilder();
                // The column order in this INSERT must match the value lines below one for one.
                // The values are spliced in as quoted text, not passed as parameters.
                insertSQL.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is the local clock formatted as yyyy-MM-dd HH:mm:ss and quoted as
                // text.
                insertSQL.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Values come from BmsInstance rather than a resolved BMS. A null SetStrValue
                // passes through EscapeSqlText as null, and interpolating null gives an empty
                // string. The column then receives '' and the NOT NULL constraint still holds.
                insertSQL.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                insertSQL.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                insertSQL.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                insertSQL.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                insertSQL.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                insertSQL.AppendLine($"'{EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                insertSQL.AppendLine(");");
                // A positive affected-row count shows the success notice. Zero shows the error
                // notice instead.
                if (SQLiteHelper.ExecuteNonQuery(insertSQL.ToString()) > 0)
                { Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success); }
                else { Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error); }
                return;
            });

            systemCfgs.Add(B35ModuleInfo);
            #endregion
            #region (RC)模组序列号信息
            // Group 9 holds one text entry, read with GetCloudKey and written with SetCloudKey.
            var B35ModuleSN = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
            };
            var x2C13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            B35ModuleSN.Configs.Add(x2C13);
            B35ModuleSN.HasRead = true;
            B35ModuleSN.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The read request is built from bms.SelectPack, as with the other read
                        // commands.
                        var sp1 = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });
            });
            B35ModuleSN.HasWrite = true;
            B35ModuleSN.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // The length check runs before polling is paused, so a rejected value
                        // leaves polling untouched. Up to 13 characters pass; 14 or more show
                        // LengthErr instead.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // This code runs on a pool thread, so the notice is marshalled to the
                            // UI thread through DispatcherHelper before it is shown.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // SetCloudKey is given the whole bms, so it works from the value that
                        // passed the check above.
                        var sp1 = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sp1);
                        taskManager.ContinuePolling(true);
                    });
            });

            systemCfgs.Add(B35ModuleSN);
            #endregion


            #region (RC)模组蓝牙名称查询信息区
            // Group 10. The name typed into Configs[0] is sent as a query, and the rssi entry is a
            // second text field in the same group.
            var ForBlueToothName = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName"),
            };
            var BlueToothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            ForBlueToothName.Configs.Add(BlueToothName);
            var BlueToothName_rssi = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            ForBlueToothName.Configs.Add(BlueToothName_rssi);
            ForBlueToothName.HasRead = true;
            ForBlueToothName.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // An empty or null name stops the query before polling is touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // Unlike the link-based commands, this packet is built in place. The
                        // payload is the typed name, wrapped by GenB35CMD and framed by
                        // GenCommand.
                        SendPack sp1 = new SendPack();
                        byte Cmd = 0x67;

                        string blueToothName = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is a length-prefixed ASCII string: byte 0 holds the
                        // character count and the following bytes hold the ASCII codes, so "AB"
                        // becomes 02 41 42. The count is cast to byte, which wraps for names
                        // longer than 255 characters.
                        byte[] mAry = new byte[blueToothName.Length + 1];
                        mAry[0] = (byte)blueToothName.Length;
                        byte[] nAry = Encoding.ASCII.GetBytes(blueToothName);
                        Array.Copy(nAry, 0, mAry, 1, nAry.Length);

                        // GenB35CMD wraps the payload with 0x0F04. GenCommand then frames it for
                        // address bms.Adr under command byte 0x67. The SSID query and the network
                        // connect below use the same path with 0x0F05 and 0x0F03.
                        byte[] data = GenB35CMD(mAry, 0x0F04);
                        var cmdBuffer = GenCommand(data, bms.Adr, Cmd);
                        //最终指令
                        sp1.Command = cmdBuffer;
                        // sp1.Cmd is set to the same byte that was used when framing the command.
                        sp1.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(sp1);//进BMS队列
                        // Polling stays paused for 3 seconds after queuing, blocking this pool
                        // thread, before it resumes. The link-based commands above resume polling
                        // at once.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
            });

            systemCfgs.Add(ForBlueToothName);

            #endregion


            #region (RC)模组SSID查询信息区
            // Group 11 mirrors the Bluetooth-name query. It reads SystemCfgs[11].Configs[0] and
            // sends 0x0F05 instead of 0x0F04.
            var ForSSID = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = ResourceManager.Current.GetStringResourceByKey("ForSSID"),
            };
            var WiFiName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            ForSSID.Configs.Add(WiFiName);
            var WiFiName_rssi = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            ForSSID.Configs.Add(WiFiName_rssi);
            ForSSID.HasRead = true;
            ForSSID.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID stops the query before polling is touched, and the
                        // user is asked to enter one.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sp1 = new SendPack();
                        byte Cmd = 0x67;

                        // The payload has the same shape as the Bluetooth query: a count byte
                        // followed by ASCII bytes, for example "ab" becomes 02 61 62.
                        string wiFiName = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] mAry = new byte[wiFiName.Length + 1];
                        mAry[0] = (byte)wiFiName.Length;
                        byte[] nAry = Encoding.ASCII.GetBytes(wiFiName);
                        Array.Copy(nAry, 0, mAry, 1, nAry.Length);

                        byte[] data = GenB35CMD(mAry, 0x0F05);
                        var cmdBuffer = GenCommand(data, bms.Adr, Cmd);
                        //最终指令
                        sp1.Command = cmdBuffer;
                        sp1.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(sp1);//进BMS队列
                        // Polling is resumed after the same 3-second wait used by the Bluetooth
                        // query.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
            });

            systemCfgs.Add(ForSSID);
            #endregion
            #region (RC)模组连接SSD信息区
            // Group 12. Its title is a literal string, and it uses HasConnect and Connect instead
            // of read and write.
            var ConnectNetwork = new SystemSettingPack(BmsInstance)
            {
                IsHide = true,
                Title = "Connect Network",
            };
            ConnectNetwork.Configs.Add(new SystemConfig("ssid", 0, BmsInstance) { IsText = true, IsTextBox = true });
            ConnectNetwork.Configs.Add(new SystemConfig("password", 0, BmsInstance) { IsText = true, IsTextBox = true });
            ConnectNetwork.HasConnect = true;
            ConnectNetwork.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<Abstract.CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Both fields are required. The SSID is checked first, then the password,
                        // and each failure shows its own notice and returns before polling is
                        // paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sp1 = new SendPack();
                        byte Cmd = 0x67;

                        string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The buffer holds two length-prefixed strings back to back. For ssid "ab"
                        // and password "xyz" it has 2+3+2 = 7 bytes: 02 61 62 03 78 79 7A.
                        byte[] mAry = new byte[ssid.Length + password.Length + 2];
                        mAry[0] = (byte)ssid.Length;
                        byte[] nAry = Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(nAry, 0, mAry, 1, nAry.Length);

                        // The password's count byte sits right after the SSID bytes, at index
                        // ssid.Length + 1 (3 in the example). Its text starts at ssid.Length + 2
                        // (4 in the example).
                        mAry[ssid.Length + 1] = (byte)password.Length;
                        byte[] bAry = Encoding.ASCII.GetBytes(password);
                        Array.Copy(bAry, 0, mAry, ssid.Length + 2, bAry.Length);

                        // The only change from the two queries is 0x0F03. The framing with bms.Adr
                        // and 0x67 is the same.
                        byte[] data = GenB35CMD(mAry, 0x0F03);

                        var cmdBuffer = GenCommand(data, bms.Adr, Cmd);
                        //最终指令
                        sp1.Command = cmdBuffer;
                        sp1.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(sp1);//进BMS队列
                        // Polling stays paused for 3 seconds after the connect packet is queued,
                        // as in the two queries.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
            });
            systemCfgs.Add(ConnectNetwork);
            #endregion

            // The caller receives the groups in the order they were added. The SystemCfgs indexes
            // used by the handlers depend on that order.
            return systemCfgs;
        }

        /// <summary>
        /// Escapes a value for the single-quoted literals in the INSERT above by doubling each
        /// single quote, so it's becomes it''s. Null comes back as null. No other character is
        /// changed.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
