/*
 * Builds the setting groups for this protocol's settings page: voltage and current calibration,
 * pack count, current limit, intermittent charge, capacity display, cycle count and product
 * information. Each group is a SystemSettingPack holding SystemConfig entries, and the entries
 * carry Read, Write, Calibration or Reset commands. Most of these commands follow one pattern.
 * Each resolves the BMS, ConfigManager and TaskManager, plus the CommunicationLink registered
 * under the selected protocol name. When the BMS is connected, a background task stops polling,
 * has the link build a frame from the BMS state, enqueues it and resumes polling. Some commands
 * reach values in bms.SystemCfgs by fixed positions, and those positions line up with the order in
 * which groups and entries are added here.
 */
using Autofac;

using GalaSoft.MvvmLight.Command;

using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol;

public partial class PACE_RS485_V10_40771 : RS485Protocal
{
    /// <summary>
    /// Creates a new collection with new entries and new command delegates on every call, so each
    /// caller gets its own objects. Eight groups are added in a fixed order, and the code does not
    /// depend on anything built by an earlier call.
    /// </summary>
    public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
    {
        ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

        #region 基础参数
        // First group (index 0): reference voltage and total voltage. Both are text boxes with a
        // calibration action and start at 0.0.
        SystemSettingPack basePackVoltage = new(BmsInstance);
        basePackVoltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
        var baseVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, BmsInstance);
        baseVoltage.IsTextBox = true;
        baseVoltage.CanCalibration = true;
        // The services are resolved when the command runs, not when the page is built. The link
        // therefore follows whichever protocol name is selected at click time. When IsConnect is
        // false the command does nothing and gives no message.
        baseVoltage.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                // The exchange runs on a pool task, off the caller's thread. If StopPolling
                // returns false, the task returns early. In that case no frame is queued and
                // ContinuePolling is not called here.
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The link builds the frame from the bms object, which holds the values
                    // entered on the page. ContinuePolling runs right after the frame is enqueued,
                    // not after any reply arrives.
                    var CalibrationVoltagePack = selectLink.CalibrationReferenceVoltage(bms);
                    taskManager.Transfer_Enqueue(CalibrationVoltagePack);
                    taskManager.ContinuePolling();
                });
            }
        });

        // Same sequence as the reference voltage, but the frame comes from
        // CalibrationTotalVoltage.
        var totalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
        totalVoltage.IsTextBox = true;
        totalVoltage.CanCalibration = true;
        totalVoltage.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    var CalibrationVoltagePack = selectLink.CalibrationTotalVoltage(bms);
                    taskManager.Transfer_Enqueue(CalibrationVoltagePack);
                    taskManager.ContinuePolling();
                });
            }
        });
        basePackVoltage.Configs.Add(baseVoltage);
        basePackVoltage.Configs.Add(totalVoltage);
        systemSettingPacks.Add(basePackVoltage);
        #endregion
        #region 电流
        // Second group (index 1). The entries are added in the order charge current, zero current,
        // discharge current. The reset commands below read positions 0 and 2 of this group.
        SystemSettingPack settingCurrent = new(BmsInstance);
        settingCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
        var chargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
        #region 充电电流校准
        chargeCurrent.CanCalibration = true;
        chargeCurrent.IsTextBox = true;
        // Charge current calibration sends CalibrationChargingCurrent built from the current bms
        // values.
        chargeCurrent.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    var CalibrationChargeCurrentPack = selectLink.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(CalibrationChargeCurrentPack);
                    taskManager.ContinuePolling();
                });
            }
        });
        #endregion
        #region 充电电流clear
        // Clearing reuses the calibration frame instead of a separate command. It sets the stored
        // value to 0 and then calls CalibrationChargingCurrent, so the device receives a charge
        // calibration of zero rather than the entered figure.
        chargeCurrent.CanReset = true;
        chargeCurrent.Reset = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // Index [1][0] is the second group and its first entry, which is chargeCurrent
                    // in the order built here. The zero is written after polling has stopped, so
                    // any value the user typed is replaced before the frame is built.
                    bms.SystemCfgs[1].Configs[0].SetValue = 0;
                    var CalibrationChargeCurrentPack = selectLink.CalibrationChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(CalibrationChargeCurrentPack);
                    taskManager.ContinuePolling();
                });
            }
        });
        #endregion
        // Zero-point calibration has a Calibration command but no Reset, unlike the charge and
        // discharge entries.
        var zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
        zeroCurrent.IsTextBox = true;
        zeroCurrent.CanCalibration = true;
        #region 电流零点校准
        zeroCurrent.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The frame comes from CurrentZeroCalibration with the bms object, using the
                    // same stop, enqueue and resume order.
                    var CurrentZeroCalibrationPack = selectLink.CurrentZeroCalibration(bms);
                    taskManager.Transfer_Enqueue(CurrentZeroCalibrationPack);
                    taskManager.ContinuePolling();
                });
            }
        });
        #endregion
        var disChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
        #region 放电电流校准
        disChargeCurrent.CanCalibration = true;
        disChargeCurrent.IsTextBox = true;
        // Discharge calibration mirrors the charge case, using CalibrationDisChargingCurrent.
        disChargeCurrent.Calibration = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    var CalibrationDischargeCurrentPack = selectLink.CalibrationDisChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(CalibrationDischargeCurrentPack);
                    taskManager.ContinuePolling();
                });
            }
        });
        #endregion
        #region 放电电流clear
        disChargeCurrent.CanReset = true;
        // Clearing works the same way as for charge: zero the stored value, then send the
        // discharge calibration frame.
        disChargeCurrent.Reset = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // Index [1][2] is the third entry of the second group, disChargeCurrent.
                    // Inserting an entry ahead of it, or reordering the three Adds below, would
                    // make this reset zero a different value.
                    bms.SystemCfgs[1].Configs[2].SetValue = 0;
                    var CalibrationDisChargeCurrentPack = selectLink.CalibrationDisChargingCurrent(bms);
                    taskManager.Transfer_Enqueue(CalibrationDisChargeCurrentPack);
                    taskManager.ContinuePolling();
                });
            }
        });
        #endregion
        settingCurrent.Configs.Add(chargeCurrent);
        settingCurrent.Configs.Add(zeroCurrent);
        settingCurrent.Configs.Add(disChargeCurrent);
        systemSettingPacks.Add(settingCurrent);
        #endregion
        #region 产品参数

        #region 产品个数设置
        // Third group (index 2): pack count. This entry starts from the integer 0 rather than 0.0.
        // It has only a Write command, which sends SetNumberOfBattery built from bms.
        SystemSettingPack packAmountSetting = new(BmsInstance);
        packAmountSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
        var packAmount = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
        packAmount.IsTextBox = true;
        packAmount.CanWrite = true;
        packAmount.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    var numSetPack = selectLink.SetNumberOfBattery(bms);
                    taskManager.Transfer_Enqueue(numSetPack);
                    taskManager.ContinuePolling();
                });
            }
        });
        packAmountSetting.Configs.Add(packAmount);
        systemSettingPacks.Add(packAmountSetting);
        #endregion
        #region 限流参数设置
        SystemSettingPack limitCurrentSetting = new(BmsInstance);
        limitCurrentSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
        var startupCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
        // The three numbers passed to SetItemSource give the entry its value source. The same call
        // appears on the other ranged entries with their own figures.
        startupCurrent.SetItemSource(1.0, 1.0, 350.0);
        startupCurrent.CanWrite = true;
        startupCurrent.IsTextBox = true;
        // Write sends SetCurrentLimitParameters built from the bms state, which holds the entered
        // startup current.
        startupCurrent.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    var startupCurrent = selectLink.SetCurrentLimitParameters(bms);
                    taskManager.Transfer_Enqueue(startupCurrent);
                    taskManager.ContinuePolling();
                });
            }
        });
        startupCurrent.CanRead = true;
        // Read needs only bms.Adr, so the request carries the device address and no entered value.
        startupCurrent.Read = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    var startupCurrent = selectLink.ReadCurrentLimitParameters(bms.Adr);
                    taskManager.Transfer_Enqueue(startupCurrent);
                    taskManager.ContinuePolling();
                });
            }
        });
        //0x99_0809
        var limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0);
        // limitGear is built differently from the other entries: it uses a string key and
        // GlobalMaster text, without BmsInstance. The write below looks it up again by the same
        // key "0x99_0809", so the two strings must stay identical.
        limitGear.SetItemSource(5.0, 1.0, 100.0);
        limitGear.IsCheckBox = true;
        limitGear.CanWrite = true;
        // Write uses the class's own ControlCommand instead of a link method, so no ConfigManager
        // or link is resolved.
        limitGear.Write = new RelayCommand(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The checkbox state BValue picks the control category. A checked box sends
                    // 萍恩限流档位解锁 and an unchecked one sends 萍恩限流档位锁止, both addressed to bms.Adr.
                    var limitGearWrite = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.萍恩限流档位解锁 : ControlCategory.萍恩限流档位锁止, bms.Adr);
                    taskManager.Transfer_Enqueue(limitGearWrite);
                    taskManager.ContinuePolling();
                });
            }
        });
        limitGear.CanRead = true;
        // Read sends no frame. When connected, it only sets DefaultStatus to true on a background
        // task, without stopping or resuming polling.
        limitGear.Read = new(() =>
        {
            if (BootStrapper.Resolve<BMS>().IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    DefaultStatus = true;
                });
            }
        });

        limitCurrentSetting.Configs.Add(startupCurrent);
        limitCurrentSetting.Configs.Add(limitGear);
        systemSettingPacks.Add(limitCurrentSetting);
        #endregion

        #region 间歇充电设置
        // Fourth group (index 3): intermittent charge, shown as a combo box whose choices come
        // from SetItemSource(75, 1, 96).
        SystemSettingPack intermittentChargeSetting = new(BmsInstance);
        intermittentChargeSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
        var intmtChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
        intmtChargeLimit.IsComboBox = true;
        intmtChargeLimit.SetItemSource(75, 1, 96);
        intmtChargeLimit.CanWrite = true;
        intmtChargeLimit.Write = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The frame comes from SetCapacityReleasePercentage, built from the bms state
                    // that holds the selected value.
                    var intmtLimitWrite = selectLink.SetCapacityReleasePercentage(bms);
                    taskManager.Transfer_Enqueue(intmtLimitWrite);
                    taskManager.ContinuePolling();
                });
            }
        });
        intermittentChargeSetting.Configs.Add(intmtChargeLimit);
        systemSettingPacks.Add(intermittentChargeSetting);
        #endregion

        #region 电量显示设置
        // Fifth group (index 4): capacity display with three text boxes for remaining, full and
        // design capacity. Read and write belong to the group itself, through HasRead/HasWrite,
        // rather than to each entry, so one action covers all three values.
        SystemSettingPack powerDisplaySetting = new(BmsInstance);
        powerDisplaySetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
        var remainCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance);
        remainCapacity.IsTextBox = true;
        powerDisplaySetting.Configs.Add(remainCapacity);
        var fullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance);
        fullyCapacity.IsTextBox = true;
        powerDisplaySetting.Configs.Add(fullyCapacity);
        var designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance);
        designCapacity.IsTextBox = true;
        powerDisplaySetting.Configs.Add(designCapacity);
        powerDisplaySetting.HasRead = true;
        powerDisplaySetting.HasWrite = true;
        powerDisplaySetting.Write = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // SetPACKCapacityInfo builds a single frame from bms, so one write covers all
                    // three capacity fields together.
                    var powerDisplayWrite = selectLink.SetPACKCapacityInfo(bms);
                    taskManager.Transfer_Enqueue(powerDisplayWrite);
                    taskManager.ContinuePolling();
                });
            }
        });
        powerDisplaySetting.Read = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The read request is built from bms.Adr alone, like the startup current read,
                    // so it carries no entered value.
                    var powerDisplayWrite = selectLink.GetPACKCapacityInfo(bms.Adr);
                    taskManager.Transfer_Enqueue(powerDisplayWrite);
                    taskManager.ContinuePolling();
                });
            }
        });
        systemSettingPacks.Add(powerDisplaySetting);
        #endregion

        #region 循环次数设置
        // Sixth group (index 5): charge cycle count. The write below finds this entry as
        // SystemCfgs[6].Configs[0], the seventh group by that index and its first entry.
        SystemSettingPack recursiveNumSetting = new(BmsInstance);
        recursiveNumSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
        var circleNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
        circleNum.SetItemSource(0, 1, ushort.MaxValue);
        circleNum.IsTextBox = true;
        circleNum.CanWrite = true;
        circleNum.Write = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            // This range check runs before the connection check and before any service is
            // resolved. The value must be at least 0 and strictly below ushort.MaxValue. For
            // example, 65534 passes and is sent, while 65535 or a negative value is dropped
            // without any message.
            if (bms.SystemCfgs[6].Configs[0].SetValue < ushort.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
            {
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The frame comes from SetNumberOfCharges with the bms state, using the
                        // same stop, enqueue and resume order.
                        var recursiveNumWrite = selectLink.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(recursiveNumWrite);
                        taskManager.ContinuePolling();
                    });
                }
            }
        });
        recursiveNumSetting.Configs.Add(circleNum);
        systemSettingPacks.Add(recursiveNumSetting);
        #endregion

        #region 产品信息
        // Seventh group (index 6): product information. It has two text entries, one for the BMS
        // and one for the pack, and each has its own write only.
        SystemSettingPack productInfoSetting = new(BmsInstance);
        productInfoSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
        var bmsProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance);
        bmsProductInfo.IsText = true;
        bmsProductInfo.IsTextBox = true;
        bmsProductInfo.CanWrite = true;
        bmsProductInfo.Write = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The BMS product text is sent through SetBMSProductInformation, built from
                    // the bms state.
                    var productInfoWrite = selectLink.SetBMSProductInformation(bms);
                    taskManager.Transfer_Enqueue(productInfoWrite);
                    taskManager.ContinuePolling();
                });
            }
        });
        var packProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance);
        packProductInfo.IsText = true;
        packProductInfo.IsTextBox = true;
        packProductInfo.CanWrite = true;
        packProductInfo.CanWrite = true;
        packProductInfo.Write = new(() =>
        {
            var bms = BootStrapper.Resolve<BMS>();
            var configManager = BootStrapper.Resolve<ConfigManager>();
            var taskManager = BootStrapper.Resolve<TaskManager>();
            var selectLink = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
            if (bms.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                        return;
                    // The pack product text goes through a separate link method,
                    // SetPACKProductInformation, so each entry writes only its own information.
                    var productInfoWrite = selectLink.SetPACKProductInformation(bms);
                    taskManager.Transfer_Enqueue(productInfoWrite);
                    taskManager.ContinuePolling();
                });
            }
        });
        productInfoSetting.Configs.Add(bmsProductInfo);
        productInfoSetting.Configs.Add(packProductInfo);
        systemSettingPacks.Add(productInfoSetting);
        #endregion
        #endregion
        // The caller receives the groups in the order they were added. That order is what the
        // fixed positions [1][0], [1][2] and [6][0] in the commands above depend on.
        return systemSettingPacks;
    }
}
