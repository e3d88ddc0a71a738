/*
 * Builds this protocol's settings page as an ordered collection of SystemSettingPack groups, each
 * holding SystemConfig entries with display flags and RelayCommand handlers. Most handlers follow
 * one pattern: resolve the BMS, ConfigManager, TaskManager and the CommunicationLink for the
 * selected protocol at click time, check that the BMS is connected, then on a pool task pause
 * polling, enqueue a frame built by the link and resume polling. Several handlers read user input
 * from bms.SystemCfgs by position, and those positions match the order in which packs and configs
 * are added below. The hidden module packs build their 0x67 frames directly with GenB35CMD and
 * GenCommand. One Write stores module info in a SQLite table and sends nothing to the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V29_41730 : RS232Protocal
    {
        /// <summary>
        /// Each call builds a new collection with new SystemConfig objects and new commands;
        /// nothing is cached. Pack order matters: handlers below index bms.SystemCfgs at 1, 6 and 8
        /// to 12, which are the positions of the current, cycle, info, SN, Bluetooth-name, SSID and
        /// connect packs in this list. Inserting, removing or moving a pack shifts which data those
        /// handlers read.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> settingPacks = new ObservableCollection<SystemSettingPack>();

            // Position 0 in the returned list. It holds two entries that each have only a
            // Calibration command, with no Read or Write.
            var voltageSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            var voltageConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the command runs, not when the page is built, so
                    // the handler uses whatever is registered at click time. The link is looked up
                    // by config.SelectedProtocolName, so a change of protocol changes which link
                    // builds the frame.
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // When the BMS is not connected, the click does nothing: no notice is shown
                    // and no task starts.
                    if (bms.IsConnect)
                    {
                        // The send runs on a thread-pool task, so StopPolling does not block the
                        // thread that executed the RelayCommand.
                        Task.Factory.StartNew(() =>
                        {
                            // Polling is paused before the frame is queued. If StopPolling returns
                            // false, the task returns before a frame is built and ContinuePolling
                            // is not called, so polling stays in whatever state the task manager
                            // left it.
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // The handler passes the whole bms object and no value of its own, so
                            // the link builds the frame from whatever bms holds at this moment.
                            var sendPack = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling resumes right after the enqueue, without waiting for a
                            // reply. The module handlers near the end sleep 3000 ms before
                            // resuming.
                            taskManager.ContinuePolling();
                        });
                    }
                }),
            };
            voltageSettingPack.Configs.Add(voltageConfig);
            // This is config 1 of pack 0. It uses the same pattern as the base-voltage entry, but
            // the link builds its frame with CalibrationTotalVoltage.
            var totalVoltageConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            var sendPack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            voltageSettingPack.Configs.Add(totalVoltageConfig);
            settingPacks.Add(voltageSettingPack);


            // Position 1. Configs are added as 0 charge current, 1 zero current, 2 discharge
            // current. The two Reset handlers address bms.SystemCfgs[1].Configs[0] and [2] by
            // exactly these positions.
            var currentSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };
            var currentConfig = new SystemConfig(
               ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // The charge-current Calibration and Reset both build their frame with
                            // CalibrationChargingCurrent. They differ only in the zero that Reset
                            // stores first.
                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训

                            // Stores 0 in the charge-current entry (pack 1, config 0), then builds
                            // the same frame as Calibration, so the builder runs with zero in that
                            // entry. The assignment happens only after StopPolling succeeds. If
                            // polling cannot be stopped, the entry keeps its previous value.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;

                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(currentConfig);
            // Zero current is config 1 of pack 1. It has Calibration only and no Reset, which is
            // why the Reset indices are 0 and 2.
            var zeroCurrentConfig = new SystemConfig(
               ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // CurrentZeroCalibration also receives the whole bms object, like the
                            // other calibration builders.
                            var sendPack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(zeroCurrentConfig);
            var disChargeCurrentConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训

                            // Index 2 is discharge current because zero current occupies index 1.
                            // For example, with configs [charge, zero, discharge], Configs[2] is
                            // discharge; adding an entry before it would make this line zero a
                            // different value.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;

                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            currentSettingPack.Configs.Add(disChargeCurrentConfig);
            // The current pack is added second, giving it position 1, which the Reset handlers
            // above depend on.
            settingPacks.Add(currentSettingPack);




            // Position 2: a single battery-count entry with Write only. There is no Read command,
            // so the value shown comes only from this config.
            var systemSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            var batteryCountConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // The entered count goes to SetNumberOfBattery through bms, with no
                            // range check in this handler.
                            var sendPack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            systemSettingPack.Configs.Add(batteryCountConfig);
            settingPacks.Add(systemSettingPack);

            #region 设置电流采样门限

            // Position 3 groups the start-up current threshold with a separate checkbox flag. Both
            // entries have Read and Write commands.
            var limitCurrentPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };
            var limitCurrentConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // The write builder takes the whole bms object, while the Read below
                            // passes only bms.SelectPack.
                            var sendPack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // Reads here hand the link bms.SelectPack rather than bms. The
                            // pack-level reads further down follow the same convention.
                            var sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            limitCurrentConfig.SetItemSource(1, 1, 350);
            limitCurrentPack.Configs.Add(limitCurrentConfig);

            // This entry uses a different constructor: a key string plus a label looked up through
            // GlobalMaster, with no BmsInstance. The Write handler finds the entry again with
            // GlobalMaster.GetSystemConfig and the same key, so the two strings must stay
            // identical.
            var gearCurrentConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Only the BMS and task manager are resolved. No link is needed because the
                    // frame comes from this class's own ControlCommand.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // The checkbox's BValue picks the category: true sends
                            // ControlCategory.Enable and false sends ControlCategory.Disable, both
                            // for bms.SelectPack. BValue is read on the worker task at send time,
                            // not at click time.
                            var bytese = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Enable : ControlCategory.Disable, bms.SelectPack);
                            taskManager.Transfer_Enqueue(bytese);
                            taskManager.ContinuePolling();
                        });
                    }
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // This Read sends no frame and never touches polling. On a connected BMS it
                    // only sets DefaultStatus to true from a pool task.
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                })
            };
            gearCurrentConfig.SetItemSource(5, 1, 100);
            limitCurrentPack.Configs.Add(gearCurrentConfig);
            // The limit pack is position 3; the intermittent-charge pack follows at 4.
            settingPacks.Add(limitCurrentPack);
            #endregion

            // Position 4: one combo-box entry, written through SetCapacityReleasePercentage. There
            // is no Read command.
            var RelieveHM = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };

            var RelieveChargePercent = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // The percentage reaches the frame only through bms; the handler does
                            // no validation of its own.
                            var sendPack = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            RelieveChargePercent.SetItemSource(75, 1, 96);
            RelieveHM.Configs.Add(RelieveChargePercent);
            settingPacks.Add(RelieveHM);

            #region 电量信息

            // Position 5. The three capacity entries have no commands of their own. Read and Write
            // are attached to the pack, so one click covers all three entries with a single frame.
            var powerSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            var residueConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerSettingPack.Configs.Add(residueConfig);
            var chargeFullConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerSettingPack.Configs.Add(chargeFullConfig);
            var deviceConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true
            };
            powerSettingPack.Configs.Add(deviceConfig);
            // The pack-level flags pair with the pack-level Read and Write commands assigned next.
            powerSettingPack.HasRead = true;
            powerSettingPack.HasWrite = true;
            powerSettingPack.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // One SetPACKCapacityInfo frame per click, built from the whole bms
                            // object.
                            var sendPack = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                });
            powerSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;//停止轮训
                        // GetPACKCapacityInfo gets bms.SelectPack, like the other reads.
                        var sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            settingPacks.Add(powerSettingPack);
            #endregion

            #region 循环次数写入
            // Position 6. Its only entry is config 0, which the Write handler reads back as
            // bms.SystemCfgs[6].Configs[0].
            var circleSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            var circleConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    // The range check runs before the connection check and before any service is
                    // resolved. Values from 0 through 65534 pass; negative values and 65535 or
                    // above are dropped with no notice and no frame. For example, 1200 is sent and
                    // -1 does nothing.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;//停止轮训
                                // SetNumberOfCharges builds the frame from bms after the range
                                // check has passed.
                                var sendPack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling();
                            });
                        }
                    }


                })
            };
            // The item source is set after the object initializer finishes, on the completed
            // config.
            circleConfig.SetItemSource(0, 1, 65535);
            circleSettingPack.Configs.Add(circleConfig);
            settingPacks.Add(circleSettingPack);
            #endregion

            #region 电池注册信息
            // Position 7: two text entries, each with Write only and its own link builder, one for
            // BMS information and one for pack information.
            var productSettingPack = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            // Like the other IsText entries in this file, whose handlers read SetStrValue, this
            // entry holds text rather than a number.
            var bmsRegisterInfoConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // SetBMSProductInformation and SetPACKProductInformation are separate
                            // frames; writing one entry does not send the other.
                            var sendPack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                })
            };
            productSettingPack.Configs.Add(bmsRegisterInfoConfig);
            var pacRegisterInfoConfig = new SystemConfig(
                ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            var sendPack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                }) 
            };
            productSettingPack.Configs.Add(pacRegisterInfoConfig);
            settingPacks.Add(productSettingPack);
            #endregion

            #region Parameters

            var config1 = BootStrapper.Resolve<ConfigManager>();
                // Position 8, hidden by IsHide. Configs go in as 0 status, 1 MAC, 2 firmware, 3
                // license, 4 rssi, 5 ssid, 6 password. The Write below reads Configs[1] through
                // [6] by these positions, in column order.
                SystemSettingPack BMSOnlyInfoSettingPack = new SystemSettingPack(BmsInstance);
                BMSOnlyInfoSettingPack.IsHide = true;
                BMSOnlyInfoSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

                var cur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };

            BMSOnlyInfoSettingPack.Configs.Add(cur);
                var Mac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BMSOnlyInfoSettingPack.Configs.Add(Mac);
                var fw = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BMSOnlyInfoSettingPack.Configs.Add(fw);
                // The last four labels are literal strings passed straight to the constructor, not
                // keys looked up through ResourceManager.
                var license = new SystemConfig("license", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BMSOnlyInfoSettingPack.Configs.Add(license);
                var rssi = new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BMSOnlyInfoSettingPack.Configs.Add(rssi);
                var ssid = new SystemConfig("ssid", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BMSOnlyInfoSettingPack.Configs.Add(ssid);
                var password = new SystemConfig("password", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BMSOnlyInfoSettingPack.Configs.Add(password);




            // Read asks the device through GetSpecialPara. Write never talks to the device; it
            // only records the shown values in a local table.
            BMSOnlyInfoSettingPack.HasRead = true;
            BMSOnlyInfoSettingPack.HasWrite = true;
                BMSOnlyInfoSettingPack.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训

                            // Declared explicitly as SendPack, the same type the module handlers
                            // below fill by hand.
                            SendPack sendPack = link.GetSpecialPara(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                // This Write has no Task and no IsConnect check, so it runs on the thread that
                // executes the command and works with the BMS disconnected. That is why
                // Notice.Show is called directly here, while the pool-task handlers below go
                // through DispatcherHelper.
                BMSOnlyInfoSettingPack.Write = new RelayCommand(() =>
                {
                    // The CREATE statement runs on every click before the insert, so the insert
                    // never targets a missing table. IF NOT EXISTS leaves an existing table's
                    // columns unchanged, so the column list here and the insert list below must
                    // change together.
                    StringBuilder createTableSql = new StringBuilder();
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
                    // The return value of the CREATE call is ignored; only the insert's row count
                    // decides which notice is shown.
                    SQLiteHelper.ExecuteNonQuery(createTableSql.ToString());
                    StringBuilder insertSql = new StringBuilder();
                    insertSql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                    // Local time in 24-hour form, stored as quoted text in the DATE column.
                    insertSql.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                    // Each value is wrapped in single quotes, with any embedded quote doubled as
                    // SQL string syntax requires: ab'c becomes 'ab''c'. A null SetStrValue makes
                    // the ?. expression null, which interpolates as nothing, giving '' — an empty
                    // string, which passes NOT NULL. Values come from BmsInstance, not a resolved
                    // BMS.
                    insertSql.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[1].SetStrValue?.Replace("'", "''")}',");
                    insertSql.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[2].SetStrValue?.Replace("'", "''")}',");
                    insertSql.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[3].SetStrValue?.Replace("'", "''")}',");
                    insertSql.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[4].SetStrValue?.Replace("'", "''")}',");
                    insertSql.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[5].SetStrValue?.Replace("'", "''")}',");
                    // The last value has no trailing comma because the closing parenthesis
                    // follows.
                    insertSql.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[6].SetStrValue?.Replace("'", "''")}'");
                    insertSql.AppendLine(");");
                    // A row count above zero shows the success notice. Zero shows the Fault
                    // notice.
                    if (SQLiteHelper.ExecuteNonQuery(insertSql.ToString()) > 0)
                    {
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                    }
                    else
                    {
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    }
                });
                settingPacks.Add(BMSOnlyInfoSettingPack);



                // Position 9, hidden. It has one text entry, read with GetCloudKey and written
                // with SetCloudKey, and the Write takes its input from
                // bms.SystemCfgs[9].Configs[0].
                SystemSettingPack B35ModuleSNSettingPack = new SystemSettingPack(BmsInstance);
                B35ModuleSNSettingPack.IsHide = true;
                B35ModuleSNSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
                var sn = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                B35ModuleSNSettingPack.Configs.Add(sn);
                B35ModuleSNSettingPack.HasRead = true;
                B35ModuleSNSettingPack.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;//停止轮训
                            // The read builder receives bms.SelectPack, following the read
                            // convention used above.
                            var sendPack = link.GetCloudKey(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                B35ModuleSNSettingPack.HasWrite = true;
                B35ModuleSNSettingPack.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The length check runs before StopPolling, so a rejected value never
                            // pauses polling. Up to 13 characters pass; 14 or more show the
                            // LengthErr notice. SetStrValue is read with .Length and no null
                            // check, so it must hold a string here.
                            if (13 < bms.SystemCfgs[9].Configs[0].SetStrValue.Length)
                            {
                                // This code runs on a pool task, so the notice is marshalled to
                                // the UI thread with CheckBeginInvokeOnUI before the handler
                                // returns.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }

                            if (!taskManager.StopPolling()) return;//停止轮训
                            // SetCloudKey takes the whole bms object and reads the entered text
                            // from it.
                            var sendPack = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                settingPacks.Add(B35ModuleSNSettingPack);


                // Position 10, hidden. Its Read builds a 0x67 frame itself from the name typed in
                // Configs[0]. The rssi entry at index 1 is not used by this handler.
                SystemSettingPack BLetoothSSIDnameSettingPack = new SystemSettingPack(BmsInstance);
                BLetoothSSIDnameSettingPack.IsHide = true;
                BLetoothSSIDnameSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
                var BLetoothSSIDname = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)

                {
                    IsText = true,
                    IsTextBox = true
                };
                BLetoothSSIDnameSettingPack.Configs.Add(BLetoothSSIDname);

                var rssi1 = new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BLetoothSSIDnameSettingPack.Configs.Add(rssi1);


                BLetoothSSIDnameSettingPack.HasRead = true;
                BLetoothSSIDnameSettingPack.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // A null or empty name shows a notice built from the PleaseInput and
                            // BlueToothName texts, then returns before polling is touched.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }

                            // Unlike the link-based handlers, this ignores the result of
                            // StopPolling, so the frame is queued whether or not polling stopped.
                            taskManager.StopPolling();
                            SendPack sendpack = new SendPack();
                            byte cmd = 0x67;
                            var ssid = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is a length byte followed by the ASCII bytes of the
                            // name. For example, "AB" gives {2, 0x41, 0x42}. The length is cast to
                            // byte, so 300 characters would store 44 (300 mod 256) while still
                            // copying 300 bytes. For ASCII text, GetBytes returns one byte per
                            // character, so a.Length equals ssid.Length and fills the buffer
                            // exactly.
                            byte[] data = new byte[ssid.Length + 1];
                            data[0] = (byte)(ssid.Length);
                            byte[] a = System.Text.Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(a, 0, data, 1, a.Length);
                            // GenB35CMD takes the payload and 0x0F04, then GenCommand adds bms.Adr
                            // and cmd to produce the bytes that are sent. The same cmd is also
                            // stored in sendpack.Cmd.
                            byte[] commandNoAT = GenB35CMD(data, 0X0F04);
                            byte[] commandByte = GenCommand(commandNoAT, bms.Adr, cmd);
                            sendpack.Command = commandByte;
                            sendpack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendpack);
                            // The pool thread sleeps 3000 ms with polling still paused after the
                            // enqueue, then resumes polling. This blocks a pool thread, not the
                            // UI.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                settingPacks.Add(BLetoothSSIDnameSettingPack);

                // Position 11, hidden. It uses the same one-field frame layout as the
                // Bluetooth-name read, but takes its input from bms.SystemCfgs[11].Configs[0].
                SystemSettingPack BntwrkSSIDSettingPack = new SystemSettingPack(BmsInstance);
                BntwrkSSIDSettingPack.IsHide = true;
                BntwrkSSIDSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
                var BntwrkSSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)

                {
                    IsText = true,
                    IsTextBox = true
                };
                BntwrkSSIDSettingPack.Configs.Add(BntwrkSSID);

                var rssi11 = new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                BntwrkSSIDSettingPack.Configs.Add(rssi11);

                BntwrkSSIDSettingPack.HasRead = true;
                BntwrkSSIDSettingPack.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }

                            taskManager.StopPolling();
                            SendPack sendpack = new SendPack();
                            byte cmd = 0x67;
                            var ssid = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] data = new byte[ssid.Length + 1];
                            data[0] = (byte)(ssid.Length);
                            byte[] a = System.Text.Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(a, 0, data, 1, a.Length);
                            // This is the only byte-level difference from the Bluetooth-name
                            // frame: 0x0F05 is passed to GenB35CMD instead of 0x0F04.
                            byte[] commandNoAT = GenB35CMD(data, 0X0F05);
                            byte[] commandByte = GenCommand(commandNoAT, bms.Adr, cmd);
                            sendpack.Command = commandByte;
                            sendpack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendpack);
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                settingPacks.Add(BntwrkSSIDSettingPack);

                // Position 12, hidden. It has a Connect command instead of Read or Write, and its
                // title and notice captions are literal strings rather than resource lookups.
                SystemSettingPack ConnectSettingPack = new SystemSettingPack(BmsInstance);
                ConnectSettingPack.IsHide = true;
                ConnectSettingPack.Title = "Connect Network";
                var ConnectSSID = new SystemConfig("ssid", 0, BmsInstance)

                {
                    IsText = true,
                    IsTextBox = true
                };
                ConnectSettingPack.Configs.Add(ConnectSSID);

                var Connectnet = new SystemConfig("password", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true
                };
                ConnectSettingPack.Configs.Add(Connectnet);
                ConnectSettingPack.HasConnect = true;
                ConnectSettingPack.Connect = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The fields are checked in order. An empty ssid reports only ssid and
                            // returns before the password is checked, so at most one notice shows
                            // per click.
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

                            // Here too the StopPolling result is ignored, and the frame is sent
                            // even if polling did not stop.
                            taskManager.StopPolling();
                            SendPack sendpack = new SendPack();
                            byte cmd = 0x67;
                            var ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            var connectNet = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // The payload holds two length-prefixed fields back to back: ssid
                            // length, ssid bytes, password length, password bytes. The buffer
                            // therefore needs both lengths plus two prefix bytes. For example,
                            // ssid "ab" and password "xyz" give seven bytes
                            // {2,'a','b',3,'x','y','z'}: the password length lands at index
                            // ssid.Length + 1 = 3 and its bytes start at index 4.
                            byte[] data = new byte[ssid.Length + connectNet.Length + 2];
                            data[0] = (byte)(ssid.Length);
                            byte[] a = System.Text.Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(a, 0, data, 1, a.Length);
                            data[ssid.Length + 1] = (byte)(connectNet.Length);
                            byte[] b = System.Text.Encoding.ASCII.GetBytes(connectNet);
                            Array.Copy(b, 0, data, ssid.Length + 2, b.Length);
                            // The frame is wrapped with 0x0F03, then completed with bms.Adr and
                            // cmd 0x67 like the other module frames.
                            byte[] commandNoAT = GenB35CMD(data, 0x0F03);
                            byte[] commandByte = GenCommand(commandNoAT, bms.Adr, cmd);
                            sendpack.Command = commandByte;
                            sendpack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(sendpack);
                            // Polling stays paused for 3000 ms after the enqueue, as in the two
                            // module reads above.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling();
                        });
                    }
                });
                settingPacks.Add(ConnectSettingPack);



            // Thirteen packs are returned, at positions 0 through 12, in the order they were
            // added.
            return settingPacks;
        
        }
        #endregion
    }
}
