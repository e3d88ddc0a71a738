/*
 * Builds the settings pages for this RS485 protocol as an ordered collection of titled packs. Each
 * pack holds labelled items whose calibration, reset, read and write buttons are RelayCommands.
 * Most commands act only when the BMS is connected: on a background task they pause polling,
 * enqueue a frame built by the CommunicationLink registered under the selected protocol name, then
 * resume polling. Write frames are built from the whole BMS object, while read frames take only
 * its address. Several commands reach back into bms.SystemCfgs by numeric pack and item index, so
 * the order in which packs and items are added here matters.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;
using System.Xml.Serialization;
using UnitsNet;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class EM_PACE_RS485_NS_V16 : RS485Protocal
    {
        /// <summary>
        /// Returns a new collection on each call, with fresh items and commands, and nothing is
        /// cached. Packs are appended in a fixed order, giving positions 0 to 13: voltage, current,
        /// battery count, start-up current, intermittent charge, capacity, cycle count, product
        /// info, IP, upload interval, satellites, mileage, cloud key and small-current calibration.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            #region 电压校准
            // Pack position 0. Its two items offer only Calibration, and each calibration frame is
            // produced by a link method that receives the whole BMS rather than the item.
            SystemSettingPack v = new SystemSettingPack(BmsInstance);
            v.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            var voltageBase = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            voltageBase.IsTextBox = true;
            voltageBase.CanCalibration = true;
            // Dependencies are resolved inside the command body, not when the page is built, so
            // the command uses whichever BMS, TaskManager and link are registered at the moment
            // the button is pressed. When the BMS is not connected, the click is ignored without
            // any message.
            voltageBase.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by ConfigManager.SelectedProtocolName, so changing the
                // selected protocol changes which link builds the frame on the next click.
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        // StopPolling gates the whole exchange. When it returns false, no frame is
                        // built or queued, and this command does not call ContinuePolling either.
                        if (taskManager.StopPolling())
                        {
                            var calibration = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(calibration);
                            // ContinuePolling follows the enqueue directly in the same task, so
                            // polling is paused only while the frame is built and queued.
                            taskManager.ContinuePolling();
                        }
                    });
            });
            v.Configs.Add(voltageBase);
            // Same flow as the base-voltage item, but the link builds the total-voltage
            // calibration frame instead.
            var voltageTotal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            voltageTotal.IsTextBox = true;
            voltageTotal.CanCalibration = true;
            voltageTotal.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var calibration = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(calibration);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            v.Configs.Add(voltageTotal);
            systemSettingPacks.Add(v);
            #endregion

            #region 电流校准
            // Pack position 1. The item order is charge (0), zero (1), discharge (2), and the two
            // Reset commands below depend on it because they address items as
            // SystemCfgs[1].Configs[0] and SystemCfgs[1].Configs[2].
            SystemSettingPack c = new SystemSettingPack(BmsInstance);
            c.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            var currentCharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            currentCharge.CanCalibration = true;
            currentCharge.IsTextBox = true;
            currentCharge.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var calibration = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(calibration);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            currentCharge.CanReset = true;
            // Reset reuses the charging-current calibration frame after forcing the charge item's
            // SetValue to 0. The device therefore gets a calibration carrying zero instead of the
            // value typed by the user.
            currentCharge.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // Index 1 is the current pack and index 0 is its charge item in the
                            // order built here. Inserting a pack before position 1, or an item
                            // before the charge item, would zero a different field. The zero is
                            // written on the background task, after polling has stopped.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var calibration = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(calibration);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            c.Configs.Add(currentCharge);
            // Zero-current calibration has no Reset, and its frame comes from
            // CurrentZeroCalibration rather than from the charge or discharge builders.
            var currentZero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            currentZero.IsTextBox = true;
            currentZero.CanCalibration = true;
            currentZero.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var calibration = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(calibration);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            c.Configs.Add(currentZero);
            // Discharge calibration mirrors the charge item: Calibration sends the typed value,
            // and Reset below sends zero through the same discharge frame builder.
            var currentDisCharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            currentDisCharge.CanCalibration = true;
            currentDisCharge.IsTextBox = true;
            currentDisCharge.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var calibration = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(calibration);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            currentDisCharge.CanReset = true;
            currentDisCharge.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // Index 2 is the discharge item because the zero-current item sits
                            // between it and the charge item. The typed value is overwritten with
                            // 0 before the discharge calibration frame is built.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var calibration = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(calibration);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            c.Configs.Add(currentDisCharge);
            systemSettingPacks.Add(c);
            #endregion

            #region PACE扩展命令
            #region 电池组信息
            // Pack position 2 holds a single writable battery-count item. It has no Read, so this
            // page can send the count but cannot fetch it.
            SystemSettingPack s = new SystemSettingPack(BmsInstance);
            s.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var serialNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            serialNum.IsTextBox = true;
            serialNum.CanWrite = true;
            serialNum.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // SetNumberOfBattery is given the BMS, not the serialNum item, so the
                            // value sent is whatever the BMS model holds when the task runs.
                            var setting = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            s.Configs.Add(serialNum);
            systemSettingPacks.Add(s);
            #endregion
            #region 设置默认电池启动电流限值
            // Pack position 3. The start-up current item has both Read and Write. The second item
            // is built differently: it is keyed by a string and labelled through GlobalMaster
            // instead of being tied to the BMS instance.
            SystemSettingPack electricitySettingPack = new SystemSettingPack(BmsInstance);
            electricitySettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCurrent.SetItemSource(1, 1, 350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            startUpCurrent.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var setting = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            // Read passes only bms.Adr to ReadCurrentLimitParameters. This command just queues the
            // request, and no reply is handled here.
            startUpCurrent.CanRead = true;
            startUpCurrent.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var setting = link.ReadCurrentLimitParameters(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            electricitySettingPack.Configs.Add(startUpCurrent);
            // Write later finds this item again by the same key through
            // GlobalMaster.GetSystemConfig, so the key passed here and the key used in Write must
            // stay identical.
            var currentStatus = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            currentStatus.SetItemSource(5, 1, 100);
            currentStatus.IsCheckBox = true;
            currentStatus.CanWrite = true;
            // This write resolves only the BMS and the TaskManager. The frame comes from this
            // class's own ControlCommand, not from a CommunicationLink, so the selected protocol
            // name plays no part.
            currentStatus.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The checkbox state picks the category: BValue true sends ChargeMos,
                            // false sends DisChargeMos, and both are addressed to bms.Adr. The
                            // value is read on the background task after polling stops, so it
                            // reflects the checkbox at that moment, not at click time.
                            var command = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.ChargeMos : ControlCategory.DisChargeMos, bms.Adr);
                            taskManager.Transfer_Enqueue(command);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            currentStatus.CanRead = true;
            // Read sends nothing to the device and does not pause polling. It only sets
            // DefaultStatus to true on a background task, and only when the BMS is connected.
            currentStatus.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            electricitySettingPack.Configs.Add(currentStatus);
            systemSettingPacks.Add(electricitySettingPack);
            #endregion
            #region 设置间歇性充电
            // Pack position 4 holds one combo-box item. It has a Write through
            // SetCapacityReleasePercentage and no Read command.
            SystemSettingPack intermitentChargeSettingPack = new SystemSettingPack(BmsInstance);
            intermitentChargeSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var CapacityReleasePercentage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0,
                BmsInstance);
            CapacityReleasePercentage.IsComboBox = true;
            CapacityReleasePercentage.SetItemSource(75, 1, 96);
            CapacityReleasePercentage.CanWrite = true;
            CapacityReleasePercentage.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The frame is built from the BMS model, so the value the user picked
                            // must already be reflected there when the task runs.
                            var setting = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            intermitentChargeSettingPack.Configs.Add(CapacityReleasePercentage);
            systemSettingPacks.Add(intermitentChargeSettingPack);
            #endregion
            #region 电量+设计容量设置
            // Pack position 5. Its three items have no commands of their own. HasRead and HasWrite
            // enable pack-level buttons, so remaining, full and design capacity are exchanged
            // together.
            SystemSettingPack capacitySettingPack = new SystemSettingPack(BmsInstance);
            capacitySettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var remainCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remainCapacity.IsTextBox = true;
            capacitySettingPack.Configs.Add(remainCapacity);
            var fullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullCapacity.IsTextBox = true;
            capacitySettingPack.Configs.Add(fullCapacity);
            var designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            capacitySettingPack.Configs.Add(designCapacity);
            capacitySettingPack.HasRead = true;
            capacitySettingPack.HasWrite = true;
            capacitySettingPack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // One write frame covers the whole pack and is built from the BMS.
                            // There is no per-item write, so a single capacity value cannot be
                            // sent alone.
                            var setting = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            capacitySettingPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The pack-level read needs only the address. It queues one request
                            // for all three capacity values.
                            var setting = link.GetPACKCapacityInfo(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            systemSettingPacks.Add(capacitySettingPack);
            #endregion
            #region 充放电循环次数配置
            // Pack position 6. The write check below reaches this cycle-count item as
            // SystemCfgs[6].Configs[0], so its position matters. The variable name differs from
            // capacitySettingPack above only in letter case.
            SystemSettingPack CapacitySettingPack = new SystemSettingPack(BmsInstance);
            CapacitySettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var uCycle = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            uCycle.SetItemSource(0, 1, 65535);
            uCycle.IsTextBox = true;
            uCycle.CanWrite = true;
            uCycle.Write = new RelayCommand(() =>
            {
                // The range check runs on the UI thread before the connection check and reads the
                // value held in the BMS model. Values 0 to 65534 pass. For example, 65534 is
                // written, while 65535 or a negative value is dropped without a message.
                if (BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue < 65535 && BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling())
                            {
                                // Only reached after the range check and the connection check both
                                // pass. The frame is built from the same BMS model value that was
                                // just checked.
                                var setting = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(setting);
                                taskManager.ContinuePolling();
                            }
                        });
                }
            });
            CapacitySettingPack.Configs.Add(uCycle);
            systemSettingPacks.Add(CapacitySettingPack);
            #endregion
            #region 产品信息
            // Pack position 7, a single text item. Its write passes both the BMS and
            // SystemCfgs[7].Configs[0], which is this product-info item in the order built here.
            SystemSettingPack productSettingPack = new SystemSettingPack(BmsInstance);
            productSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var productInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            // The IP, port, cloud key and password items use the same IsText plus IsTextBox pair.
            // Numeric text-box items elsewhere set only IsTextBox.
            productInfo.IsText = true;
            productInfo.IsTextBox = true;
            productInfo.CanWrite = true;
            productInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var setting = link.SetPACKProductInformation(bms, bms.SystemCfgs[7].Configs[0]);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            productSettingPack.Configs.Add(productInfo);
            systemSettingPacks.Add(productSettingPack);
            #endregion
            #region IP参数
            // Pack position 8: a checkbox, an address item and a port item, read and written
            // together through the pack-level commands.
            SystemSettingPack ipSetting = new SystemSettingPack(BmsInstance);
            ipSetting.Title = ResourceManager.Current.GetStringResourceByKey("IPPara");
            // Set up like the limit-gear checkbox, but built with the BMS-instance constructor and
            // given no command of its own. On this page, the pack-level Read and Write are the
            // only device actions.
            var vipstatu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CommOrUpdate"), 0, BmsInstance);
            vipstatu.SetItemSource(5, 1, 100);
            vipstatu.IsCheckBox = true;
            var IP = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IPAddr"), 0, BmsInstance);
            IP.IsTextBox = true;
            IP.IsText = true;
            var port = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Port"), 0, BmsInstance);
            port.IsTextBox = true;
            port.IsText = true;
            ipSetting.Configs.Add(vipstatu);
            ipSetting.Configs.Add(IP);
            ipSetting.Configs.Add(port);
            ipSetting.HasRead = true;
            ipSetting.HasWrite = true;
            ipSetting.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // SetIPParameter is given the BMS, so one frame is queued for the
                            // whole page rather than one per item.
                            var setting = link.SetIPParameter(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            ipSetting.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The IP read queues one address-only request. Filling the three items
                            // from a reply happens outside this command.
                            var setting = link.GetIPParameter(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            systemSettingPacks.Add(ipSetting);
            #endregion
            #region 单板主动上报信息周期
            // Pack position 9. Its three interval items are labelled with literal strings rather
            // than resource keys, so their labels are not looked up through ResourceManager.
            SystemSettingPack uUpload = new SystemSettingPack(BmsInstance);
            uUpload.Title = ResourceManager.Current.GetStringResourceByKey("SendIntervalOfBoard");
            var Sport_HZ = new SystemConfig("Sport_HZ", 0, BmsInstance);
            Sport_HZ.IsTextBox = true;
            var Static_HZ = new SystemConfig("Static_HZ", 0, BmsInstance);
            Static_HZ.IsTextBox = true;
            var Idle_HZ = new SystemConfig("Idle_HZ", 0, BmsInstance);
            Idle_HZ.IsTextBox = true;
            uUpload.Configs.Add(Sport_HZ);
            uUpload.Configs.Add(Static_HZ);
            uUpload.Configs.Add(Idle_HZ);
            uUpload.HasRead = true;
            uUpload.HasWrite = true;
            uUpload.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // Write sends all three intervals in one frame built from the BMS. The
                            // Read below requests them with the address only.
                            var setting = link.SetSendIntervalOfBoard(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            uUpload.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var setting = link.GetSendIntervalOfBoard(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            systemSettingPacks.Add(uUpload);
            #endregion
            
            #region 获取当前单板检测到的卫星数量
            // Pack position 10 is read-only: the item has Read but no Write. The pack title and
            // the item label use the same resource key.
            SystemSettingPack uNumSat = new SystemSettingPack(BmsInstance);
            uNumSat.Title = ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard");
            var NumSat = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"), 0, BmsInstance);
            NumSat.IsTextBox = true;
            NumSat.CanRead = true;
            NumSat.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // Only the satellite-count request is queued here. The displayed
                            // number depends on how the reply is handled elsewhere.
                            var setting = link.GetSatelliteNumOfBoard(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            uNumSat.Configs.Add(NumSat);
            systemSettingPacks.Add(uNumSat);
            #endregion
            #region 里程数
            // Pack position 11: a single mileage item with its own Read, which uses the address
            // only, and its own Write, which uses the whole BMS.
            SystemSettingPack uMile = new SystemSettingPack(BmsInstance);
            uMile.Title = ResourceManager.Current.GetStringResourceByKey("Mileage");
            var Mileage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mileage"), 0, BmsInstance);
            Mileage.IsTextBox = true;
            Mileage.CanRead = true;
            Mileage.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var setting = link.GetMileage(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            Mileage.CanWrite = true;
            Mileage.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // SetMileage builds its frame from the BMS model, not from the Mileage
                            // local, and the frame is queued once.
                            var setting = link.SetMileage(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            uMile.Configs.Add(Mileage);
            systemSettingPacks.Add(uMile);
            #endregion
            #region 云端参数Key/password
            // Pack position 12: key and password text items handled together through the
            // pack-level Read and Write.
            SystemSettingPack uCloud = new SystemSettingPack(BmsInstance);
            uCloud.Title = ResourceManager.Current.GetStringResourceByKey("CloudKeyPassword");
            var Key = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudKey"), 0, BmsInstance);
            Key.IsTextBox = true;
            Key.IsText = true;
            var Password = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudPassword"), 0, BmsInstance);
            Password.IsTextBox = true;
            Password.IsText = true;
            uCloud.Configs.Add(Key);
            uCloud.Configs.Add(Password);
            uCloud.HasRead = true;
            uCloud.HasWrite = true;
            uCloud.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // Write queues a single SetCloudKey frame built from the BMS. Unlike
                            // the Read below, it is sent only once.
                            var setting = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            uCloud.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The same request frame object is queued twice, with a 1500 ms sleep
                            // in between, while polling stays paused. The sleep blocks this
                            // background task, not the UI thread, and polling resumes only after
                            // the second enqueue.
                            var setting = link.GetCloudKey(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            Thread.Sleep(1500);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            systemSettingPacks.Add(uCloud);
            #endregion
            #region 小电流校准
            // Pack position 13, the last one: two current items with a pack-level Read only.
            // HasWrite is not set and no Write command is assigned, so these values cannot be sent
            // from this page.
            SystemSettingPack uSmallCal = new SystemSettingPack(BmsInstance);
            uSmallCal.Title = ResourceManager.Current.GetStringResourceByKey("CalibrateSmallCurrent");
            var vChg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ChargeCurrent"), 0, BmsInstance);
            vChg.IsTextBox = true;
            var vDisChg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DisChargeCurrent"), 0, BmsInstance);
            vDisChg.IsTextBox = true;
            uSmallCal.Configs.Add(vChg);
            uSmallCal.Configs.Add(vDisChg);
            uSmallCal.HasRead = true;
            uSmallCal.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cfgManager.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The small-current values are requested by address only. This command
                            // does not fill vChg or vDisChg.
                            var setting = link.GetCalibrateSmallCurrent(bms.Adr);
                            taskManager.Transfer_Enqueue(setting);
                            taskManager.ContinuePolling();
                        }
                    });
            });
            systemSettingPacks.Add(uSmallCal);
            #endregion
            #endregion
            // No command has run by this point, so building the pages sends nothing to the device.
            // Every exchange happens only when a command is invoked later.
            return systemSettingPacks;
        }
    }
}
