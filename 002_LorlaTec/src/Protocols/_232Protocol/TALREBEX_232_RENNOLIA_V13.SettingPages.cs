/*
 * Builds this protocol's settings page as an ordered collection of titled SystemSettingPack
 * groups, each holding SystemConfig entries with RelayCommand handlers for calibrate, reset, read
 * and write. Most handlers resolve the BMS, ConfigManager, TaskManager and the CommunicationLink
 * for the selected protocol name when the command runs. They act only when the BMS is connected,
 * and move the work to a pool task that stops polling, queues one frame and resumes polling.
 * Several handlers reach into bms.SystemCfgs or BmsInstance.SystemCfgs by fixed pack and config
 * indices that match the order in which packs and configs are added here, so reordering entries
 * shifts those indices. One write handler stores module fields in a local SQLite table instead of
 * sending a frame.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System;
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RENNOLIA_V13 : RS232Protocal
    {
        /// <summary>
        /// Builds a new collection on each call. Packs are added in this order: voltage (0),
        /// current (1), cell count (2), current limit (3), intermittent charge (4), capacity (5),
        /// cycle count (6), product info (7), module info (8), module SN (9), Bluetooth name (10),
        /// SSID (11) and segmented cycle times (12). Handlers below use these positions directly,
        /// for example SystemCfgs[1] for current, SystemCfgs[6] for the cycle count and
        /// SystemCfgs[8] to [11] for the hidden packs.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var syssettingpacks = new ObservableCollection<SystemSettingPack>();

            // Every pack and most configs here are constructed with BmsInstance. Each title comes
            // from a localized resource key, and each Configs collection keeps insertion order,
            // which the index-based handlers depend on.
            SystemSettingPack vcc_settingpack = new SystemSettingPack(BmsInstance);
            vcc_settingpack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // The second constructor argument is 0 for every BmsInstance-bound config in this
            // method. CanCalibration is paired with a Calibration command. Configs that need
            // writing use CanWrite/Write, and configs that need reading use CanRead/Read.
            SystemConfig syscfg_base = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            syscfg_base.IsTextBox = true;
            syscfg_base.CanCalibration = true;
            // Services are resolved each time the command runs, not when the page is built, so the
            // frame comes from the protocol selected at click time. If the BMS is not connected,
            // the click does nothing and shows no notice.
            syscfg_base.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // StopPolling(true) must succeed first. If it returns false, the task exits
                    // without sending anything and without calling ContinuePolling. Otherwise the
                    // calibration frame is queued with Transfer_Enqueue and ContinuePolling(true)
                    // resumes polling. If building the frame throws, the task ends before polling
                    // is resumed. This stop, queue, resume sequence is repeated in almost every
                    // handler below.
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        // Only the frame builder differs between the calibration handlers:
                        // CalibrationReferenceVoltage here, then CalibrationTotalVoltage,
                        // CalibrationChargingCurrent, CurrentZeroCalibration and
                        // CalibrationDisChargingCurrent. Each receives the whole bms object.
                        var pack_cal = protocol.CalibrationReferenceVoltage(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            vcc_settingpack.Configs.Add(syscfg_base);

            SystemConfig syscfg_total = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            syscfg_total.IsTextBox = true;
            syscfg_total.CanCalibration = true;
            syscfg_total.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        // Same flow as the reference voltage handler, with the frame built by
                        // CalibrationTotalVoltage.
                        var pack_cal = protocol.CalibrationTotalVoltage(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            vcc_settingpack.Configs.Add(syscfg_total);

            // The voltage pack becomes index 0. The handlers in this method never read it back by
            // index.
            syssettingpacks.Add(vcc_settingpack);

            SystemSettingPack current_settingpack = new SystemSettingPack(BmsInstance);
            current_settingpack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            SystemConfig syscfg_charge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            syscfg_charge.CanCalibration = true;
            syscfg_charge.IsTextBox = true;
            // Charge current calibration is the first entry added to the current pack, so it sits
            // at SystemCfgs[1].Configs[0]. The Reset handler below relies on that position.
            syscfg_charge.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        var pack_cal = protocol.CalibrationChargingCurrent(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            //充电电流校准复位
            syscfg_charge.CanReset = true;
            // Reset does not use a separate device command. Inside the task it sets the charge
            // entry's SetValue to 0 and then sends the same CalibrationChargingCurrent frame.
            // Whatever that builder reads from the entry is therefore zero at send time.
            syscfg_charge.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        // SystemCfgs[1].Configs[0] is the charge current entry, because pack 1 is
                        // the current pack and its configs are charge (0), zero (1) and discharge
                        // (2). The value is cleared only after polling has stopped and before the
                        // frame is built. It stays 0 afterwards.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var pack_cal = protocol.CalibrationChargingCurrent(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            current_settingpack.Configs.Add(syscfg_charge);

            SystemConfig syscfg_zero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            syscfg_zero.IsTextBox = true;
            syscfg_zero.CanCalibration = true;
            syscfg_zero.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        // Zero-current calibration has a Calibration command but no Reset, unlike
                        // the charge and discharge entries on either side of it.
                        var pack_cal = protocol.CurrentZeroCalibration(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            current_settingpack.Configs.Add(syscfg_zero);

            SystemConfig syscfg_discharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            syscfg_discharge.CanCalibration = true;
            syscfg_discharge.IsTextBox = true;
            syscfg_discharge.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        // Discharge calibration uses CalibrationDisChargingCurrent. The Reset
                        // below clears the entry's value and calls the same builder.
                        var pack_cal = protocol.CalibrationDisChargingCurrent(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            //放电电流校准复位
            syscfg_discharge.CanReset = true;
            syscfg_discharge.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        // Configs[2] is the discharge entry, the third added to the current pack
                        // after charge and zero. Removing or moving the zero entry would make this
                        // index point at a different config.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var pack_cal = protocol.CalibrationDisChargingCurrent(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            current_settingpack.Configs.Add(syscfg_discharge);

            syssettingpacks.Add(current_settingpack);

            SystemSettingPack numberofbattery_setting = new SystemSettingPack(BmsInstance);
            numberofbattery_setting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            // The cell-count entry is written rather than calibrated. Its Write command queues
            // SetNumberOfBattery built from bms.
            SystemConfig systemCfgNumberBattery1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            systemCfgNumberBattery1.IsTextBox = true;
            systemCfgNumberBattery1.CanWrite = true;
            systemCfgNumberBattery1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        var pack_cal = protocol.SetNumberOfBattery(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            numberofbattery_setting.Configs.Add(systemCfgNumberBattery1);
            syssettingpacks.Add(numberofbattery_setting);

            var limitCurrentSettingPack = new SystemSettingPack(BmsInstance);
            limitCurrentSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var limitCurrentSysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The limit current config gets an item source from SetItemSource(1, 1, 350) while
            // still flagged as a text box. It carries both Write (SetCurrentLimitParameters) and
            // Read (ReadCurrentLimitParameters).
            limitCurrentSysConfig.SetItemSource(1, 1, 350);
            limitCurrentSysConfig.CanWrite = true;
            limitCurrentSysConfig.IsTextBox = true;
            limitCurrentSysConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        var pack_cal = protocol.SetCurrentLimitParameters(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }

            });
            // CanRead is set and the config is added to the pack before its Read command is
            // assigned. The pack holds the same object, so the later assignment is still visible
            // through the pack.
            limitCurrentSysConfig.CanRead = true;
            limitCurrentSettingPack.Configs.Add(limitCurrentSysConfig);

            limitCurrentSysConfig.Read = new RelayCommand(() =>
           {
               var bms = BootStrapper.Resolve<BMS>();
               var cfger = BootStrapper.Resolve<ConfigManager>();
               var mgr = BootStrapper.Resolve<TaskManager>();
               var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
               if (bms.IsConnect)
               {
                   Task.Factory.StartNew(() =>
                   {
                       if (!mgr.StopPolling(true))
                       {
                           return;
                       }
                       // Read handlers pass bms.SelectPack to the protocol, while write and
                       // calibration handlers pass the whole bms.
                       var pack_cal = protocol.ReadCurrentLimitParameters(bms.SelectPack);
                       mgr.Transfer_Enqueue(pack_cal);
                       mgr.ContinuePolling(true);
                   });
               }
           });
            // This config uses a different constructor, taking the literal key "0x99_0809" and a
            // GlobalMaster string, with no BmsInstance. The write handler looks it up again
            // through GlobalMaster.GetSystemConfig with the same literal, so both strings are
            // coupled.
            var systemCfgLimitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            systemCfgLimitGear.SetItemSource(5, 1, 100);
            systemCfgLimitGear.IsCheckBox = true;
            systemCfgLimitGear.CanWrite = true;
            // This handler does not resolve a ConfigManager or CommunicationLink. It builds the
            // frame with this class's own ControlCommand for bms.SelectPack.
            systemCfgLimitGear.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!mgr.StopPolling(true))
                            {
                                return;
                            }
                            // A BValue of true selects ControlCategory.DisableLimitingCurrent, and
                            // false selects EnableLimitingCurrent. BValue is read inside the task,
                            // after polling has stopped, so it reflects the value at send time.
                            var pack_cal = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.DisableLimitingCurrent : ControlCategory.EnableLimitingCurrent, bms.SelectPack);
                            mgr.Transfer_Enqueue(pack_cal);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            systemCfgLimitGear.CanRead = true;
            // Read sends nothing to the device. When connected, it only sets DefaultStatus to true
            // on a pool thread, without stopping or resuming polling.
            systemCfgLimitGear.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                }
            );
            limitCurrentSettingPack.Configs.Add(systemCfgLimitGear);
            // Pack 3 holds two configs: the limit current (0) and the limit gear check box (1).
            syssettingpacks.Add(limitCurrentSettingPack);

            var configIntermittentPack = new SystemSettingPack(BmsInstance);
            configIntermittentPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // The intermittent charge limit is shown as a combo box whose items come from
            // SetItemSource(75, 1, 96). Only a Write command is attached, queuing
            // SetCapacityReleasePercentage.
            var configIntermittentSysConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            configIntermittentSysConfig.IsComboBox = true;
            configIntermittentSysConfig.SetItemSource(75, 1, 96);
            configIntermittentSysConfig.CanWrite = true;
            configIntermittentSysConfig.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!mgr.StopPolling(true))
                            {
                                return;
                            }
                            var pack_cal = protocol.SetCapacityReleasePercentage(bms);
                            mgr.Transfer_Enqueue(pack_cal);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            configIntermittentPack.Configs.Add(configIntermittentSysConfig);
            syssettingpacks.Add(configIntermittentPack);

            // The remaining, full and design capacity entries have no commands of their own.
            // HasRead and HasWrite place one Read and one Write on the pack, so a single
            // SetPACKCapacityInfo or GetPACKCapacityInfo frame serves all three.
            var settingPackModel = new SystemSettingPack(BmsInstance);
            settingPackModel.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // PACK参数
            SystemConfig syscfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            syscfg.IsTextBox = true;
            settingPackModel.Configs.Add(syscfg);
            SystemConfig systemCfgFullyCapacity1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            systemCfgFullyCapacity1.IsTextBox = true;
            settingPackModel.Configs.Add(systemCfgFullyCapacity1);
            SystemConfig systemCfgRatedCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            systemCfgRatedCapacity.IsTextBox = true;
            settingPackModel.Configs.Add(systemCfgRatedCapacity);


            settingPackModel.HasRead = true;
            settingPackModel.HasWrite = true;

            settingPackModel.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        var pack_cal = protocol.SetPACKCapacityInfo(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            settingPackModel.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        // Read only queues the GetPACKCapacityInfo frame for the selected pack.
                        // Nothing in this method processes the returned values.
                        var cmdPACK = protocol.GetPACKCapacityInfo(bms.SelectPack);
                        mgr.Transfer_Enqueue(cmdPACK);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            syssettingpacks.Add(settingPackModel);

            var settingPackCycleTimes = new SystemSettingPack(BmsInstance);
            settingPackCycleTimes.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // The cycle count entry is pack 6, config 0. The write handler reads it back as
            // SystemCfgs[6].Configs[0].
            var systemCfgCycleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemCfgCycleTimes.SetItemSource(0, 1, 65535);
            systemCfgCycleTimes.IsTextBox = true;
            systemCfgCycleTimes.CanWrite = true;
            systemCfgCycleTimes.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // The range check runs on the calling thread, before the connection check and
                    // before polling stops. A value below 0, or at or above 65535, ends the
                    // command silently. For example, 65534 passes, while 65535 and -1 are
                    // rejected, so the accepted range is 0 to 65534.
                    if (bms.SystemCfgs[6].Configs[0].SetValue >= 65535 || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                    {
                        return;
                    }
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!mgr.StopPolling(true))
                            {
                                return;
                            }
                            // SetNumberOfCharges builds the frame from bms, which still holds the
                            // value that passed the range check above.
                            var pack_cal = protocol.SetNumberOfCharges(bms);
                            mgr.Transfer_Enqueue(pack_cal);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            settingPackCycleTimes.Configs.Add(systemCfgCycleTimes);
            syssettingpacks.Add(settingPackCycleTimes);
            // The product info pack (index 7) holds two text entries. Each has its own Write,
            // queuing SetBMSProductInformation or SetPACKProductInformation.
            SystemSettingPack packInfoSettingPack = new SystemSettingPack(BmsInstance);
            packInfoSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig bmsInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            bmsInfo.IsText = true;
            bmsInfo.IsTextBox = true;
            bmsInfo.CanWrite = true;
            bmsInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        var pack_cal = protocol.SetBMSProductInformation(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            packInfoSettingPack.Configs.Add(bmsInfo);
            SystemConfig packInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            packInfo.IsText = true;
            packInfo.IsTextBox = true;
            packInfo.CanWrite = true;
            packInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfger = BootStrapper.Resolve<ConfigManager>();
                var mgr = BootStrapper.Resolve<TaskManager>();
                var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!mgr.StopPolling(true))
                        {
                            return;
                        }
                        var pack_cal = protocol.SetPACKProductInformation(bms);
                        mgr.Transfer_Enqueue(pack_cal);
                        mgr.ContinuePolling(true);
                    });
                }
            });
            packInfoSettingPack.Configs.Add(packInfo);
            syssettingpacks.Add(packInfoSettingPack);
            var kindsProtocolTypeConfig = BootStrapper.Resolve<ConfigManager>();
            // The hidden module info pack is index 8. Its configs are status (0), MAC (1),
            // firmware version (2), license (3), rssi (4), ssid (5) and password (6). The Write
            // handler reads Configs[1] to [6] by these positions.
            var spmp = new SystemSettingPack(BmsInstance);
            spmp.IsHide = true;
            spmp.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            SystemConfig sc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            sc.IsText = true;
            sc.IsTextBox = true;
            spmp.Configs.Add(sc);
            SystemConfig systemMAC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            systemMAC.IsText = true;
            systemMAC.IsTextBox = true;
            spmp.Configs.Add(systemMAC);
            SystemConfig systemCfgVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            systemCfgVersion.IsText = true;
            systemCfgVersion.IsTextBox = true;
            spmp.Configs.Add(systemCfgVersion);
            // The license, rssi, ssid and password entries use literal labels instead of resource
            // keys.
            SystemConfig systemCfgLicense = new SystemConfig("license", 0, BmsInstance);
            systemCfgLicense.IsText = true;
            systemCfgLicense.IsTextBox = true;
            spmp.Configs.Add(systemCfgLicense);
            SystemConfig systemCfgSignal = new SystemConfig("rssi", 0, BmsInstance);
            systemCfgSignal.IsText = true;
            systemCfgSignal.IsTextBox = true;
            spmp.Configs.Add(systemCfgSignal);
            SystemConfig systemCfgSSID = new SystemConfig("ssid", 0, BmsInstance);
            systemCfgSSID.IsText = true;
            systemCfgSSID.IsTextBox = true;
            spmp.Configs.Add(systemCfgSSID);
            SystemConfig systemCfgPw = new SystemConfig("password", 0, BmsInstance);
            systemCfgPw.IsText = true;
            systemCfgPw.IsTextBox = true;
            spmp.Configs.Add(systemCfgPw);
            spmp.HasRead = true;
            spmp.HasWrite = true;
            spmp.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!mgr.StopPolling(true))
                            {
                                return;
                            }
                            // Read queues GetSpecialPara for the selected pack with the usual
                            // stop, queue, resume sequence.
                            var pack_cal = protocol.GetSpecialPara(bms.SelectPack);
                            mgr.Transfer_Enqueue(pack_cal);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            // Write sends nothing to the device and does not check IsConnect. It runs on the
            // thread that executes the command, creates ModelTestInfoTable if it does not exist,
            // inserts one row built from BmsInstance module fields, and then shows a notice.
            spmp.Write = new RelayCommand(() =>
            {

                var sb = new StringBuilder();
                // The table has an auto-increment Id, a date_time column and six VARCHAR(80) NOT
                // NULL text columns. The insert below fills the six in the same order.
                sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.AppendLine("`date_time` DATE NOT NULL,");
                sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sb.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(sb.ToString());

                // Null becomes an empty string, which satisfies the NOT NULL columns. Each single
                // quote is doubled for the SQL string literal, so a'b becomes a''b.
                Func<string, string> escape = s => s == null ? string.Empty : s.Replace("'", "''");
                var sbinsert = new StringBuilder();
                sbinsert.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp uses local time in yyyy-MM-dd HH:mm:ss format, inserted as a
                // quoted string into the DATE column.
                sbinsert.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Configs[1] to [6] of pack 8 map in order to MacAddress, FirmwareVersion,
                // License, rssi, ssid and Password. Configs[0], the status entry, is not stored.
                sbinsert.AppendLine("'" + escape(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sbinsert.AppendLine("'" + escape(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sbinsert.AppendLine("'" + escape(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sbinsert.AppendLine("'" + escape(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sbinsert.AppendLine("'" + escape(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sbinsert.AppendLine("'" + escape(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sbinsert.AppendLine(");");
                // Success means ExecuteNonQuery reported more than 0 affected rows. Any other
                // result shows the error notice with the Fault text.
                if (SQLiteHelper.ExecuteNonQuery(sbinsert.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                    return;
                }
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
            });
            syssettingpacks.Add(spmp);

            // The hidden module SN pack is index 9. It has one text entry, read with GetCloudKey
            // and written with SetCloudKey.
            var spm1 = new SystemSettingPack(BmsInstance);
            spm1.IsHide = true;
            spm1.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig sc1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            sc1.IsText = true;
            sc1.IsTextBox = true;
            spm1.Configs.Add(sc1);
            spm1.HasRead = true;
            spm1.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!mgr.StopPolling(true))
                            {
                                return;
                            }
                            var pack_cal = protocol.GetCloudKey(bms.SelectPack);
                            mgr.Transfer_Enqueue(pack_cal);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            spm1.HasWrite = true;
            spm1.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            #region 校验

                            // Validation runs inside the task, before polling is stopped. A value
                            // of 14 or more characters shows an error notice, marshalled to the UI
                            // thread through DispatcherHelper, and returns with polling untouched.
                            // A value of up to 13 characters continues.
                            if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                                });
                                return;
                            }

                            #endregion
                            if (!mgr.StopPolling(true))
                            {
                                return;
                            }
                            // The SetCloudKey frame is built from bms only after validation passes
                            // and StopPolling succeeds.
                            var pack_cal = protocol.SetCloudKey(bms);
                            mgr.Transfer_Enqueue(pack_cal);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
                );
            syssettingpacks.Add(spm1);

            // The hidden Bluetooth pack is index 10, holding the name (0) and rssi (1). Its Read
            // command sends a frame carrying the entered name, built locally rather than through a
            // CommunicationLink method.
            var bt = new SystemSettingPack(BmsInstance);
            bt.IsHide = true;
            bt.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig btname = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            btname.IsText = true;
            btname.IsTextBox = true;
            bt.Configs.Add(btname);
            SystemConfig btsignal = new SystemConfig("rssi", 0, BmsInstance);
            btsignal.IsText = true;
            btsignal.IsTextBox = true;
            bt.Configs.Add(btsignal);
            bt.HasRead = true;
            bt.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            #region 校验
                            // An empty or null name shows a prompt and returns before polling is
                            // paused.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                                });
                                return;
                            }
                            #endregion
                            // If polling cannot be stopped, the task exits. Otherwise the frame is
                            // built here with this class's GenB35CMD and GenCommand.
                            if (!mgr.StopPolling(true)) return;

                            var pack = new SendPack();
                            byte controlCode = 0x67;
                            var blueName = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The data field is a length byte followed by the name's ASCII bytes.
                            // For example, "AB12" gives 5 bytes: 4, then the four character codes.
                            // The length is cast to byte, so only its low 8 bits are kept.
                            // Encoding.ASCII turns characters outside ASCII into '?'.
                            var dataField = new byte[blueName.Length + 1];
                            dataField[0] = (byte)blueName.Length;
                            var asciiCode = Encoding.ASCII.GetBytes(blueName);
                            Array.Copy(asciiCode, 0, dataField, 1, asciiCode.Length);
                            // GenB35CMD wraps the data field together with 0x0f04. GenCommand then
                            // adds bms.Adr and control code 0x67, and the pack stores the same
                            // code in Cmd.
                            var cmdData = GenB35CMD(dataField, 0x0f04);
                            var cmd = GenCommand(cmdData, bms.Adr, controlCode);
                            pack.Command = cmd;
                            pack.Cmd = controlCode;
                            mgr.Transfer_Enqueue(pack);
                            // Polling stays stopped for 3000 ms after the frame is queued, and the
                            // pool thread is blocked for that time. Shortening the sleep resumes
                            // polling sooner after the send.
                            Thread.Sleep(3000);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            syssettingpacks.Add(bt);

            // The hidden SSID pack is index 11. Its Read builds its frame like the Bluetooth pack,
            // but from SystemCfgs[11].Configs[0] and with 0x0f05.
            var ssids = new SystemSettingPack(BmsInstance);
            ssids.IsHide = true;
            ssids.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig ssid = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            ssid.IsText = true;
            ssid.IsTextBox = true;
            ssids.Configs.Add(ssid);
            SystemConfig ssidsignal = new SystemConfig("rssi", 0, BmsInstance);
            ssidsignal.IsText = true;
            ssidsignal.IsTextBox = true;
            ssids.Configs.Add(ssidsignal);
            ssids.HasRead = true;
            ssids.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            #region 校验
                            if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                                });
                                return;
                            }
                            #endregion
                            if (!mgr.StopPolling(true)) return;
                            var pack = new SendPack();
                            byte controlCode = 0x67;
                            // The variable is named blueName here as well, but it holds the SSID
                            // entry's text.
                            var blueName = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            var dataField = new byte[blueName.Length + 1];
                            dataField[0] = (byte)blueName.Length;
                            var asciiCode = Encoding.ASCII.GetBytes(blueName);
                            Array.Copy(asciiCode, 0, dataField, 1, asciiCode.Length);
                            var cmdData = GenB35CMD(dataField, 0x0f05);
                            var cmd = GenCommand(cmdData, bms.Adr, controlCode);
                            pack.Command = cmd;
                            pack.Cmd = controlCode;
                            mgr.Transfer_Enqueue(pack);
                            Thread.Sleep(3000);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            syssettingpacks.Add(ssids);

            // A second pack titled from SysConfig_Circle becomes index 12, separate from the
            // single cycle count pack at index 6. Its five text entries are labelled with
            // temperature ranges prefixed to the localized label.
            SystemSettingPack cycleTimesSettingpack = new SystemSettingPack(BmsInstance);
            cycleTimesSettingpack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            //增加充电循环次数分段管理
            SystemConfig systemCfgCycleTimes1 = new SystemConfig("-20℃-0℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemCfgCycleTimes1.IsTextBox = true;
            cycleTimesSettingpack.Configs.Add(systemCfgCycleTimes1);

            SystemConfig systemCfgCycleTimes2 = new SystemConfig("0℃-15℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemCfgCycleTimes2.IsTextBox = true;
            cycleTimesSettingpack.Configs.Add(systemCfgCycleTimes2);
            SystemConfig systemCfgCycleTimes3 = new SystemConfig("15℃-35℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemCfgCycleTimes3.IsTextBox = true;
            cycleTimesSettingpack.Configs.Add(systemCfgCycleTimes3);

            SystemConfig systemCfgCycleTimes4 = new SystemConfig("35℃-50℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemCfgCycleTimes4.IsTextBox = true;
            cycleTimesSettingpack.Configs.Add(systemCfgCycleTimes4);

            SystemConfig systemCfgCycleTimes5 = new SystemConfig("50℃-60℃" + ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            systemCfgCycleTimes5.IsTextBox = true;
            cycleTimesSettingpack.Configs.Add(systemCfgCycleTimes5);



            cycleTimesSettingpack.HasRead = true;
            cycleTimesSettingpack.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cfger = BootStrapper.Resolve<ConfigManager>();
                    var mgr = BootStrapper.Resolve<TaskManager>();
                    var protocol = BootStrapper.Resolve<CommunicationLink>(cfger.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!mgr.StopPolling(true))
                            {
                                return;
                            }
                            // The pack-level Read queues GetMileage for the selected pack. None of
                            // the five entries has a Write command.
                            var pack_cal = protocol.GetMileage(bms.SelectPack);
                            mgr.Transfer_Enqueue(pack_cal);
                            mgr.ContinuePolling(true);
                        });
                    }
                }
            );
            syssettingpacks.Add(cycleTimesSettingpack);
            // The packs are returned in the order added. The index-based handlers above
            // (SystemCfgs[1], [6], [8] to [11]) assume exactly this order.
            return syssettingpacks;
        }

    }
}
