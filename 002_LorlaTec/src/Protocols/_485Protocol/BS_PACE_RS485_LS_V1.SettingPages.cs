/*
 * Builds the settings screen for this RS485 protocol. GenSystemSettingPack returns ten
 * SystemSettingPack groups, each holding SystemConfig entries with display flags and
 * RelayCommands. Most device commands follow one pattern. When the command runs, it resolves the
 * BMS, ConfigManager, TaskManager and the CommunicationLink registered under the selected protocol
 * name, and does nothing unless the BMS is connected. It then pauses polling on a background task,
 * enqueues one SendPack and resumes polling. Several commands read values back out of
 * bms.SystemCfgs by group and entry index, so the order in which groups and entries are added here
 * is part of their contract.
 */
using Autofac;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Newtonsoft.Json;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// RS485通信协议
    /// 针对BS系列产品
    /// </summary>
    public partial class BS_PACE_RS485_LS_V1 : RS485Protocal
    {

        /// <summary>
        /// 获取设置列表列表
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in a fixed order, giving these positions: 0 voltage, 1 current,
            // 2 numbering, 3 current limit, 4 intermittent charge, 5 capacity, 6 cycle count, 7
            // product info, 8 Ethernet server, 9 Ethernet client. The Reset, cycle-count and
            // Ethernet commands below index bms.SystemCfgs with these numbers, so inserting or
            // reordering a group shifts which entry they touch.
            var result = new ObservableCollection<SystemSettingPack>();

            #region 系统设置
            #region 电压系统设置
            // The voltage group holds two text-box entries that offer calibration only. Neither
            // entry has a Read or Write command.
            var voltage = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // The reference-voltage entry is shown as a text box, and its only action is the
            // Calibration command attached below.
            SystemConfig baseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            baseVoltage.CanCalibration = true;
            // Services are resolved from BootStrapper each time the command runs, not when the
            // page is built. The command therefore uses whichever BMS and protocol link are
            // current at click time, with the link looked up by
            // ConfigManager.SelectedProtocolName.
            baseVoltage.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                // When the BMS is not connected the command returns at once: nothing is queued and
                // polling is left untouched.
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task so the UI thread is not blocked
                    // while polling is paused and the frame is queued.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling reports failure, the task leaves before building a frame
                        // and does not call ContinuePolling. Once it succeeds, every exit path
                        // must call ContinuePolling(true).
                        if (!taskManager.StopPolling(true)) return;
                        // The calibration builder receives the whole BMS object, while the read
                        // builders in this method receive only bms.Adr.
                        SendPack cmd = link.CalibrationReferenceVoltage(bms);
                        // Enqueuing happens while polling is paused, and polling is resumed right
                        // after. This command does not process any reply from the device.
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            voltage.Configs.Add(baseVoltage);
            // Total voltage uses the same calibration-only text-box layout as the reference
            // voltage.
            SystemConfig totalvoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            totalvoltage.CanCalibration = true;
            // This follows the same sequence as the reference-voltage command; only the frame
            // builder differs, CalibrationTotalVoltage.
            totalvoltage.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack cmd = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            voltage.Configs.Add(totalvoltage);

            result.Add(voltage);
            #endregion

            #region 电流系统设置
            // The current group holds three entries in this order: 0 charge current, 1 zero
            // current, 2 discharge current. The two Reset commands depend on these positions.
            var current = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            // Charge current offers both Calibration and Reset, and both send the same
            // CalibrationChargingCurrent frame.
            SystemConfig chargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            chargingCurrent.CanCalibration = true;
            chargingCurrent.IsTextBox = true;
            chargingCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            chargingCurrent.CanReset = true;
            // Reset writes 0 into this entry's SetValue and then sends the same frame as
            // Calibration. A reset is therefore a charge-current calibration with zero as the
            // entered value.
            chargingCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // [1][0] is where this method places chargingCurrent (group 1, entry 0).
                        // The zero is written after polling has stopped and before the frame is
                        // built.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            current.Configs.Add(chargingCurrent);
            // Zero current is calibration-only and has no Reset command, unlike its two
            // neighbours.
            SystemConfig zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            zeroCurrent.CanCalibration = true;
            zeroCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // CurrentZeroCalibration takes the whole BMS, like the other calibration
                        // builders.
                        SendPack cmd = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            current.Configs.Add(zeroCurrent);
            // Discharge current mirrors charge current, with Calibration and a Reset that zeroes
            // the value and recalibrates.
            SystemConfig disChargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            disChargingCurrent.CanCalibration = true;
            disChargingCurrent.IsTextBox = true;
            disChargingCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            disChargingCurrent.CanReset = true;
            disChargingCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // [1][2] is disChargingCurrent, the third entry added to the current
                        // group; zeroCurrent at [1][1] is not touched.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            current.Configs.Add(disChargingCurrent);
            result.Add(current);
            #endregion

            #region 编码
            // The numbering group holds a single text-box entry with a Write command and no Read.
            var code = new SystemSettingPack(BmsInstance);
            code.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig batteryNumSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            batteryNumSetting.IsTextBox = true;
            batteryNumSetting.CanWrite = true;
            batteryNumSetting.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // SetNumberOfBattery receives the whole BMS, so the frame is built
                            // from whatever state the BMS object holds after polling stopped.
                            SendPack cmd = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }

                });
            code.Configs.Add(batteryNumSetting);

            result.Add(code);
            #endregion  

            #region 限流设置
            // The current-limit group holds two entries: a startup current value with Read and
            // Write, and a check box with its own Write and Read.
            var limitflow = new SystemSettingPack(BmsInstance);
            limitflow.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrent.SetItemSource(1, 1, 350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            startUpCurrent.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // SetCurrentLimitParameters takes the whole BMS. The matching Read
                            // below needs only the address.
                            SendPack pack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }

                });
            startUpCurrent.CanRead = true;
            // Read only queues the request built from bms.Adr. This command does not handle the
            // reply.
            startUpCurrent.Read = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack rec = link.ReadCurrentLimitParameters(bms.Adr);
                            taskManager.Transfer_Enqueue(rec);
                            taskManager.ContinuePolling(true);
                        });
                    }

                });
            limitflow.Configs.Add(startUpCurrent);

            // limitgear uses a different SystemConfig constructor that takes a key string first,
            // and its label comes from GlobalMaster instead of ResourceManager. The Write command
            // looks the entry up again by that same key, so the two strings must stay identical.
            SystemConfig limitgear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitgear.SetItemSource(5, 1, 100);
            limitgear.IsCheckBox = true;
            limitgear.CanWrite = true;
            // This command resolves no ConfigManager or CommunicationLink and builds its frame
            // with this class's own ControlCommand.
            limitgear.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The check-box state picks the control category. BValue true sends
                        // ControlCategory.Reset and false sends ControlCategory.PowerReset, both
                        // addressed to bms.Adr.
                        SendPack pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Reset : ControlCategory.PowerReset, bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            limitgear.CanRead = true;
            // Read sends no frame and does not pause polling. When connected, it only sets
            // DefaultStatus to true from a background task.
            limitgear.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            limitflow.Configs.Add(limitgear);


            result.Add(limitflow);
            #endregion

            #region 断续充电设置
            var intermitentcharge = new SystemSettingPack(BmsInstance);
            intermitentcharge.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // This entry is a combo box fed by SetItemSource(75, 1, 96). Its Write sends the
            // chosen value through SetCapacityReleasePercentage, which takes the whole BMS.
            SystemConfig soc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            soc.IsComboBox = true;
            soc.SetItemSource(75, 1, 96);
            soc.CanWrite = true;
            soc.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var chk = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        SendPack command = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            intermitentcharge.Configs.Add(soc);
            result.Add(intermitentcharge);
            #endregion

            #region 电量设置
            var battery = new SystemSettingPack(BmsInstance);
            battery.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // Remaining, full and design capacity are plain text boxes with no commands of their
            // own.
            SystemConfig remainCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            battery.Configs.Add(remainCapacity);
            SystemConfig fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            battery.Configs.Add(fullyCapacity);

            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            battery.Configs.Add(designCapacity);

            // HasRead and HasWrite put Read and Write on the group rather than on entries. Reading
            // or writing capacity therefore happens once for the group.
            battery.HasRead = true;
            battery.HasWrite = true;
            // Write uses SetPACKCapacityInfo with the whole BMS.
            battery.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack cmd = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }

                });
            // Read uses GetPACKCapacityInfo with only the address.
            battery.Read = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack cmd = link.GetPACKCapacityInfo(bms.Adr);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }

                });
            result.Add(battery);
            #endregion

            #region 循环充电设置
            var circle = new SystemSettingPack(BmsInstance);
            circle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // SetItemSource is given 0, 1 and ushort.MaxValue for the cycle count.
            SystemConfig circleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            circleTimes.SetItemSource(0, 1, ushort.MaxValue);
            circleTimes.IsTextBox = true;
            circleTimes.CanWrite = true;
            circleTimes.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6].Configs[0] is circleTimes (group 6, entry 0). This range check
                // runs before the connection check and only lets 0 through 65534 pass. For 65535,
                // the strict < test fails, and for a negative entry the >= 0 test fails. In both
                // cases the command returns without a notice and without a frame.
                if (bms.SystemCfgs[6].Configs[0].SetValue < ushort.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // SetNumberOfCharges receives the whole BMS, after the range check has
                            // passed and polling has stopped.
                            SendPack cmd = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            circle.Configs.Add(circleTimes);
            result.Add(circle);
            #endregion

            #region 产品信息设置
            // The product-info group holds two free-text entries (IsText), each with its own
            // Write; no Read is offered.
            var productInfo = new SystemSettingPack(BmsInstance);
            productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            SystemConfig productInfo_bms = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            productInfo_bms.IsText = true;
            productInfo_bms.IsTextBox = true;
            productInfo_bms.CanWrite = true;
            productInfo_bms.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // SetBMSProductInformation builds the frame for the first text entry's
                            // Write.
                            SendPack cmd = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }

                });
            productInfo.Configs.Add(productInfo_bms);

            SystemConfig productInfo_pace = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            productInfo_pace.IsText = true;
            productInfo_pace.IsTextBox = true;
            productInfo_pace.CanWrite = true;
            productInfo_pace.CanWrite = true;
            productInfo_pace.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // SetPACKProductInformation serves the second entry; apart from the
                            // builder, the sequence is the same as the BMS product-info write.
                            SendPack cmd = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }

                });
            productInfo.Configs.Add(productInfo_pace);
            result.Add(productInfo);
            #endregion
            #region 服务器设置
            // The Ethernet server group holds five text entries in a fixed order: local IP, MAC,
            // mask, gateway, DNS. Write reads them back as SystemCfgs[8].Configs[0] to [4], so
            // this order is also the payload order.
            var ethernetserver = new SystemSettingPack(BmsInstance);
            ethernetserver.Title = ResourceManager.Current.GetStringResourceByKey("EthernetServer");
            SystemConfig serverip = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("LocalIP"), 0, BmsInstance);
            serverip.IsText = true;
            serverip.IsTextBox = true;
            ethernetserver.Configs.Add(serverip);
            SystemConfig servermac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MAC"), 0, BmsInstance);
            servermac.IsText = true;
            servermac.IsTextBox = true;
            ethernetserver.Configs.Add(servermac);
            SystemConfig servermask = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mask"), 0, BmsInstance);
            servermask.IsText = true;
            servermask.IsTextBox = true;
            ethernetserver.Configs.Add(servermask);
            SystemConfig servergateway = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Gateway"), 0, BmsInstance);
            servergateway.IsText = true;
            servergateway.IsTextBox = true;
            ethernetserver.Configs.Add(servergateway);
            SystemConfig serverdns = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DNS"), 0, BmsInstance);
            serverdns.IsText = true;
            serverdns.IsTextBox = true;
            ethernetserver.Configs.Add(serverdns);
            ethernetserver.HasRead = true;
            // Server Read and client Read both queue the same GetSpecialPara request for bms.Adr.
            ethernetserver.Read = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack cmd = link.GetSpecialPara(bms.Adr);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
            ethernetserver.HasWrite = true;
            // This Write assembles its payload by hand and frames it with GenCommand, rather than
            // calling a CommunicationLink builder.
            ethernetserver.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack cmd = new SendPack();
                            // The 23 bytes are 1 selector byte, then 4 IP, 6 MAC, 4 mask, 4
                            // gateway and 4 DNS bytes.
                            var tmp = new byte[23];
                            // Byte 0 is 0 for the server form. The client form below puts 1 there,
                            // so both writes share ControlCategory.ERP and differ by this first
                            // byte.
                            tmp[0] = 0;
                            // IsIPAddress returns null when the text is not accepted. Otherwise
                            // its first four bytes are copied to positions 1 to 4 in the order
                            // returned.
                            var _tmp = IsIPAddress(bms.SystemCfgs[8].Configs[0].SetStrValue);

                            if (_tmp == null)
                            {
                                // The warning is posted to the UI thread because this code runs on
                                // a pool thread.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning
                                  );
                                }));
                                // Polling was stopped above, so it is resumed before returning; no
                                // frame is sent for a rejected field.
                                taskManager.ContinuePolling(true);
                                return;
                            }
                            else
                            {
                                tmp[1] = _tmp[0];
                                tmp[2] = _tmp[1];
                                tmp[3] = _tmp[2];
                                tmp[4] = _tmp[3];
                            }
                            // The MAC text goes through StringToByteArray, and a null result shows
                            // the MACNotice warning. Otherwise six bytes fill positions 5 to 10.
                            var _tmp2 = StringToByteArray(bms.SystemCfgs[8].Configs[1].SetStrValue);
                            if (_tmp2 == null)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("MACNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning
                                  );
                                }));
                                taskManager.ContinuePolling(true);
                                return;
                            }
                            else
                            {
                                tmp[5] = _tmp2[0];
                                tmp[6] = _tmp2[1];
                                tmp[7] = _tmp2[2];
                                tmp[8] = _tmp2[3];
                                tmp[9] = _tmp2[4];
                                tmp[10] = _tmp2[5];

                            }

                            // Mask, gateway and DNS reuse IsIPAddress and the IPNotice warning,
                            // filling 11–14, 15–18 and 19–22. A failure in any one of them cancels
                            // the whole write, even when earlier fields were valid.
                            var _tmp3 = IsIPAddress(bms.SystemCfgs[8].Configs[2].SetStrValue);
                            if (_tmp3 == null)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning
                                  );
                                }));
                                taskManager.ContinuePolling(true);
                                return;
                            }
                            else
                            {
                                tmp[11] = _tmp3[0];
                                tmp[12] = _tmp3[1];
                                tmp[13] = _tmp3[2];
                                tmp[14] = _tmp3[3];
                            }
                            var _tmp4 = IsIPAddress(bms.SystemCfgs[8].Configs[3].SetStrValue);
                            if (_tmp4 == null)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning
                                  );
                                }));
                                taskManager.ContinuePolling(true);
                                return;
                            }
                            else
                            {
                                tmp[15] = _tmp4[0];
                                tmp[16] = _tmp4[1];
                                tmp[17] = _tmp4[2];
                                tmp[18] = _tmp4[3];
                            }
                            var _tmp5 = IsIPAddress(bms.SystemCfgs[8].Configs[4].SetStrValue);
                            if (_tmp5 == null)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning
                                  );
                                }));
                                taskManager.ContinuePolling(true);
                                return;
                            }
                            else
                            {
                                tmp[19] = _tmp5[0];
                                tmp[20] = _tmp5[1];
                                tmp[21] = _tmp5[2];
                                tmp[22] = _tmp5[3];
                            }
                            // The same ERP category byte is passed to GenCommand along with the
                            // BMS address, and is also stored in cmd.Cmd beside the framed bytes.
                            var cid = (byte)ControlCategory.ERP;
                            var bytes = GenCommand(tmp, bms.Adr, cid);
                            cmd.Command = bytes;
                            cmd.Cmd = cid;
                            taskManager.Transfer_Enqueue(cmd);
                            // Polling resumes only after the frame is queued; this is the single
                            // path on which the server settings are sent.
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
            result.Add(ethernetserver);
            #endregion

            #region 客户端设置
            // The Ethernet client group holds two text entries: remote IP at
            // SystemCfgs[9].Configs[0] and remote port at [1].
            var ethernetclient = new SystemSettingPack(BmsInstance);
            ethernetclient.Title = ResourceManager.Current.GetStringResourceByKey("EthernetClient");
            SystemConfig remoteserverip = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("RemoteIP"), 0, BmsInstance);
            remoteserverip.IsText = true;
            remoteserverip.IsTextBox = true;
            ethernetclient.Configs.Add(remoteserverip);
            SystemConfig remoteport = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("RemotePort"), 0, BmsInstance);
            remoteport.IsText = true;
            remoteport.IsTextBox = true;
            ethernetclient.Configs.Add(remoteport);
            ethernetclient.HasRead = true;
            ethernetclient.Read = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack cmd = link.GetSpecialPara(bms.Adr);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
            // The client Write mirrors the server Write but with a 7-byte payload.
            ethernetclient.HasWrite = true;
            ethernetclient.Write = new RelayCommand(
                () =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var chk = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(chk.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            SendPack cmd = new SendPack();
                            // The seven bytes are selector 1, four remote IP bytes, then the port
                            // as two bytes, high byte first.
                            var tmp = new byte[7];
                            tmp[0] = 1;
                            // An unaccepted remote IP shows the IPNotice warning, resumes polling
                            // and sends nothing.
                            var _tmp3 = IsIPAddress(bms.SystemCfgs[9].Configs[0].SetStrValue);

                            if (_tmp3 == null)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning
                                  );
                                }));
                                taskManager.ContinuePolling(true);
                                return;
                            }
                            else
                            {
                                tmp[1] = _tmp3[0];
                                tmp[2] = _tmp3[1];
                                tmp[3] = _tmp3[2];
                                tmp[4] = _tmp3[3];

                            }
                            int port;
                            // A port that does not parse as an int resumes polling and returns
                            // without any notice, unlike the IP check.
                            if (!int.TryParse(bms.SystemCfgs[9].Configs[1].SetStrValue, out port))
                            {
                                taskManager.ContinuePolling(true);
                                return;
                            }
                            // The port is written big-endian: 8080 is 0x1F90, giving tmp[5] = 0x1F
                            // and tmp[6] = 0x90. Values outside 0 to 65535 are not rejected, and
                            // the byte casts keep only the low 16 bits, so 70000 (0x11170) is sent
                            // as 0x11, 0x70.
                            tmp[5] = (byte)(port >> 8);
                            tmp[6] = (byte)(port);
                            // The ERP category byte goes both into the GenCommand frame and into
                            // cmd.Cmd, the same as in the server write.
                            var cid = (byte)ControlCategory.ERP;
                            var bytes = GenCommand(tmp, bms.Adr, cid);
                            cmd.Command = bytes;
                            cmd.Cmd = cid;
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
            result.Add(ethernetclient);
            #endregion
            #endregion
            // Each call builds new groups, entries and commands; nothing is cached between calls.
            return result;
        }
    }
}
