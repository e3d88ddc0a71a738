/*
 * Builds this protocol's system-settings page as an ordered list of SystemSettingPack groups, each
 * holding SystemConfig rows with RelayCommands for the calibrate, reset, read, write and connect
 * buttons. Almost every device command follows one path. It resolves BMS, ConfigManager,
 * TaskManager and the CommunicationLink named by ConfigManager.SelectedProtocolName from
 * BootStrapper when clicked, and does nothing unless bms.IsConnect. On a thread-pool task it calls
 * StopPolling(true), enqueues one frame, then calls ContinuePolling(true). Several commands read
 * values back through bms.SystemCfgs[n].Configs[m], and those positions line up with the order
 * packs and rows are added here, so inserting or reordering packs shifts them. The module-info
 * write is the exception: it talks to a local SQLite table instead of the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

using LorlaTec.Abstract;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.Model.Setting;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V40 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the parameter page, and the collection that
            // WithChargeCurrentProtect2 returns for it is what callers receive.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// Returns thirteen packs in a fixed order: voltage, current, battery count, start-up
        /// current, intermittent charge, capacity, cycle count and product info, then five packs
        /// marked IsHide for the module, its serial, Bluetooth name, SSID and network connection.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The index of each pack in this list is the index later used as SystemCfgs[n] inside
            // the commands, for example 1 for current, 6 for cycle count and 8 to 12 for the
            // hidden module packs.
            var list = new ObservableCollection<SystemSettingPack>();
            var pack1 = new SystemSettingPack(BmsInstance); //电压设置
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            var cif1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            cif1.IsTextBox = true;
            cif1.CanCalibration = true;
            // Services are resolved when the button is clicked, not when the page is built, so the
            // link used is whichever protocol is selected at click time.
            cif1.Calibration = new RelayCommand(() =>
            {
                //电压校正
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                // When the BMS is not connected the click returns silently, with no notice and no
                // frame.
                if (bms.IsConnect)
                {
                    // The device exchange runs on a thread-pool task so the UI thread is not held
                    // while polling is stopped and the frame is queued.
                    Task.Factory.StartNew(() =>
                    {
                        // The frame is built and queued only when StopPolling reports true; on
                        // false this command neither sends nor resumes polling.
                        if (taskmgr.StopPolling(true))
                        {
                            // The link builds the frame from the current state of the BMS object,
                            // so the value typed into this row must already be bound into it.
                            var pack = link.CalibrationReferenceVoltage(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            // Polling is resumed in the same task straight after the enqueue,
                            // keeping the stop/enqueue/continue order that every command here
                            // follows.
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            // Reference voltage is row 0 of pack 0; total voltage below is row 1.
            pack1.Configs.Add(cif1);

            var cif2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            cif2.IsTextBox = true;
            cif2.CanCalibration = true;
            cif2.Calibration = new RelayCommand(() =>
            {
                //总压校正
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Same flow as the reference-voltage command, but the link builds a
                            // total-voltage calibration frame.
                            var pack = link.CalibrationTotalVoltage(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            pack1.Configs.Add(cif2);
            list.Add(pack1);

            // Current pack, list index 1. Its rows are charge current (0), zero current (1) and
            // discharge current (2), and the reset commands below rely on that order.
            var pack2 = new SystemSettingPack(BmsInstance);//电流设置
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            var cif3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            cif3.CanCalibration = true;
            cif3.IsTextBox = true;

            cif3.Calibration = new RelayCommand(() =>
            {
                //充电电流校准
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Sends whatever charge current is currently held in row 0 of this
                            // pack as the calibration target.
                            var pack = link.CalibrationChargingCurrent(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            cif3.CanReset = true;
            cif3.Reset = new RelayCommand(() =>
            {
                //充电电流归零
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // A reset forces row 0 of pack 1, which is this charge-current row, to
                            // 0 and then sends the same calibration frame as the calibrate button.
                            // A reset is therefore a calibration at zero, and it overwrites the
                            // value the user had typed.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var pack = link.CalibrationChargingCurrent(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            pack2.Configs.Add(cif3);

            var cif4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            cif4.IsTextBox = true;
            cif4.CanCalibration = true;
            cif4.Calibration = new RelayCommand(() =>
            {
                // 电流零点校准
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Zero-point calibration uses its own link call and has no reset
                            // button.
                            var pack = link.CurrentZeroCalibration(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            pack2.Configs.Add(cif4);

            var cif5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            cif5.CanCalibration = true;
            cif5.IsTextBox = true;
            cif5.Calibration = new RelayCommand(() =>
            {
                //放电电流校准
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Discharge calibration mirrors the charge-current command, using the
                            // value in row 2 of this pack.
                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });

            cif5.CanReset = true;
            cif5.Reset = new RelayCommand(() =>
            { 
                //放电电流归零
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Forces row 2 of pack 1, the discharge-current row, to 0 before
                            // sending the discharge calibration frame, so a reset is a calibration
                            // at zero.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            pack2.Configs.Add(cif5);
            list.Add(pack2);

            // Battery-count pack, list index 2, with a single writable text row.
            var setPack1 = new SystemSettingPack(BmsInstance);
            setPack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var numCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            numCfg.IsTextBox = true;
            numCfg.CanWrite = true;

            numCfg.Write = new RelayCommand(() =>
                {
                    //电池数量设置
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmgr = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskmgr.StopPolling(true))
                            {
                                // The link reads the entered battery count from the BMS object
                                // when it builds the frame.
                                var pack = link.SetNumberOfBattery(bms);
                                taskmgr.Transfer_Enqueue(pack);
                                taskmgr.ContinuePolling(true);
                            }
                        });
                    }
                });

            setPack1.Configs.Add(numCfg);
            list.Add(setPack1);

            // Start-up current pack, list index 3, holding the start-up current row and the gear
            // checkbox row.
            var pack4 = new SystemSettingPack(BmsInstance);
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            cfg1.SetItemSource(1, 1, 350);
            cfg1.CanWrite = true;
            cfg1.IsTextBox = true;
            cfg1.Write = new RelayCommand(() =>
                {
                    //允许启动电流
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmgr = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskmgr.StopPolling(true))
                            {
                                // Builds a current-limit parameter frame from the BMS object.
                                var pack = link.SetCurrentLimitParameters(bms);
                                taskmgr.Transfer_Enqueue(pack);
                                taskmgr.ContinuePolling(true);
                            }
                        });
                    }
                });
            cfg1.CanRead = true;
            cfg1.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Unlike the write, the read is addressed to bms.SelectPack rather
                            // than the whole BMS object.
                            var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            pack4.Configs.Add(cfg1);
            // This row uses another constructor: it is keyed by the string "0x99_0809", takes its
            // title from GlobalMaster and is not tied to BmsInstance. The write command later
            // finds it again by that same key, so the two strings must match.
            var cfg2 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            cfg2.SetItemSource(5, 1, 100);
            // A checkbox row, so its state is read back as the boolean BValue.
            cfg2.IsCheckBox = true;
            cfg2.CanWrite = true;
            cfg2.Write = new RelayCommand(() =>
            {
                //放电限流档位
                var bms = BootStrapper.Resolve<BMS>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Checked sends the B35_Air_Filter_ON control category and unchecked
                            // sends B35_Air_Filter_OFF. ControlCommand is called on this protocol
                            // object, not on the resolved link, and targets bms.SelectPack.
                            var command = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.B35_Air_Filter_ON: ControlCategory.B35_Air_Filter_OFF, bms.SelectPack);
                            taskmgr.Transfer_Enqueue(command);
                            taskmgr.ContinuePolling(true);
                        }
                    });

                }
            });
            cfg2.CanRead = true;
            // This read sends no frame. On a pool task it only sets DefaultStatus to true, and
            // only while connected.
            cfg2.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    { 
                        DefaultStatus = true;
                    });
                }
            });
            pack4.Configs.Add(cfg2);
            list.Add(pack4);

            var pack5 = new SystemSettingPack(BmsInstance);
            pack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // Intermittent-charge row shown as a combo box whose items come from SetItemSource(75,
            // 1, 96).
            var cfg51 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            cfg51.IsComboBox = true;
            cfg51.SetItemSource(75, 1, 96);
            cfg51.CanWrite = true;
            cfg51.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Builds the capacity-release percentage frame from the value chosen
                            // in the combo box.
                            var pack = link.SetCapacityReleasePercentage(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            pack5.Configs.Add(cfg51);
            list.Add(pack5);

            // Capacity pack, list index 5. Its three rows have no commands of their own; the
            // pack-level Read and Write below cover all three at once.
            var setPack2 = new SystemSettingPack(BmsInstance);
            setPack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            var cfg6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            cfg6.IsTextBox = true;
            setPack2.Configs.Add(cfg6);

            var cfg7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            cfg7.IsTextBox = true;
            setPack2.Configs.Add(cfg7);

            var cfg8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            cfg8.IsTextBox = true;
            setPack2.Configs.Add(cfg8);

            setPack2.HasRead = true;
            setPack2.HasWrite = true;
            setPack2.Write = new RelayCommand(() =>
            {
                //Pack容量及剩余
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // One write frame carries the pack capacity information from the BMS
                            // object, not a separate frame per row.
                            var pack = link.SetPACKCapacityInfo(bms);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            setPack2.Read = new RelayCommand(() =>
            {
                //Pack容量及剩余
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // The read goes to bms.SelectPack, as the other read commands do.
                            var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            list.Add(setPack2);

            // Cycle-count pack, list index 6, which is the index the write command checks.
            var pack11 = new SystemSettingPack(BmsInstance); //循环次数设置
            pack11.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var cif11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cif11.SetItemSource(0, 1, 65535);
            cif11.IsTextBox = true;
            cif11.CanWrite = true;
            cif11.Write = new RelayCommand(() =>
                {
                    //循环次数设置
                    var bms = BootStrapper.Resolve<BMS>();
                    // Only counts from 0 through 65534 are sent, reading row 0 of pack 6, which is
                    // this row. A value of 65535 or a negative value makes the click do nothing,
                    // with no notice, and the range check runs before the connection check.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var taskmgr = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (taskmgr.StopPolling(true))
                                {
                                    var pack = link.SetNumberOfCharges(bms);
                                    taskmgr.Transfer_Enqueue(pack);
                                    taskmgr.ContinuePolling(true);
                                }
                            });
                        }
                    }
                });

            pack11.Configs.Add(cif11);
            list.Add(pack11);

            // Product-info pack, list index 7, with separate writable text rows for the BMS and
            // the PACK.
            var packGeneral = new SystemSettingPack(BmsInstance);
            packGeneral.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var cfgGeneral1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            cfgGeneral1.IsText = true;
            cfgGeneral1.IsTextBox = true;
            cfgGeneral1.CanWrite = true;
            cfgGeneral1.Write = new RelayCommand(() =>
                {
                    //产品信息——BMS
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmgr = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                            {
                                if (taskmgr.StopPolling(true))
                                {
                                    // Each product-info row has its own write and its own link
                                    // call; neither row has a read command.
                                    var pack = link.SetBMSProductInformation(bms); //写
                                    taskmgr.Transfer_Enqueue(pack);
                                    taskmgr.ContinuePolling(true);
                                }
                            });
                    }
                });
            packGeneral.Configs.Add(cfgGeneral1);
            var cfgGeneral2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            cfgGeneral2.IsText = true;
            cfgGeneral2.IsTextBox = true;
            cfgGeneral2.CanWrite = true;
            cfgGeneral2.CanWrite = true;
            cfgGeneral2.Write = new RelayCommand(() =>
                {
                    //产品信息——PACK
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmgr = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                            {
                                if (taskmgr.StopPolling(true))
                                {
                                    var pack = link.SetPACKProductInformation(bms); //写
                                    taskmgr.Transfer_Enqueue(pack);
                                    taskmgr.ContinuePolling(true);
                                }
                            });

                    }
                });
            packGeneral.Configs.Add(cfgGeneral2);
            list.Add(packGeneral);

            var configManager = BootStrapper.Resolve<ConfigManager>();

            // Module-info pack, list index 8. It is added with IsHide set but still takes its
            // place in the list, so SystemCfgs[8] keeps referring to it.
            var packGroUp = new SystemSettingPack(BmsInstance);
            packGroUp.IsHide = true;
            packGroUp.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

            // Row 0 holds the module's current status. The rows after it, 1 to 6, are MAC address,
            // firmware version, license, rssi, ssid and password, and the SQLite write reads them
            // by those positions.
            var ModuleInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            ModuleInfo.IsText = true;
            ModuleInfo.IsTextBox = true;
            packGroUp.Configs.Add(ModuleInfo);

            var ModuleInfo1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            ModuleInfo1.IsText = true;
            ModuleInfo1.IsTextBox = true;
            packGroUp.Configs.Add(ModuleInfo1);

            var ModuleInfo2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            ModuleInfo2.IsText = true;
            ModuleInfo2.IsTextBox = true;
            packGroUp.Configs.Add(ModuleInfo2);

            // These rows take literal strings as titles instead of resource keys.
            var software = new SystemConfig("license", 0, BmsInstance);
            software.IsText = true;
            software.IsTextBox = true;
            packGroUp.Configs.Add(software);

            var rssiInfo = new SystemConfig("rssi", 0, BmsInstance);
            rssiInfo.IsText = true;
            rssiInfo.IsTextBox = true;
            packGroUp.Configs.Add(rssiInfo);

            var ssidInfo = new SystemConfig("ssid", 0, BmsInstance);
            ssidInfo.IsText = true;
            ssidInfo.IsTextBox = true;
            packGroUp.Configs.Add(ssidInfo);

            var passwordInfo = new SystemConfig("password", 0, BmsInstance);
            passwordInfo.IsText = true;
            passwordInfo.IsTextBox = true;
            packGroUp.Configs.Add(passwordInfo);

            packGroUp.HasRead = true;
            packGroUp.HasWrite = true;
            
            packGroUp.Read =new RelayCommand(() => { 
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // A single GetSpecialPara read, addressed to the selected pack, serves
                            // every row of this pack.
                            var pack = link.GetSpecialPara(bms.SelectPack);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });

            // This write does not contact the device. It runs directly in the command, with no
            // connection check and no polling pause, and stores the pack's fields as one new row
            // in a local SQLite table.
            packGroUp.Write = new RelayCommand(() => { 
                var StrBuilder = new StringBuilder();
                // The table is created only if it is missing, so running this on every click
                // leaves an existing table and its rows as they are.
                StrBuilder.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                StrBuilder.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                StrBuilder.AppendLine("`date_time` DATE NOT NULL,");
                StrBuilder.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                StrBuilder.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                StrBuilder.AppendLine("`License` VARCHAR(80) NOT NULL,");
                StrBuilder.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                StrBuilder.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                StrBuilder.AppendLine("`Password` VARCHAR(80) NOT NULL");
                StrBuilder.AppendLine(");");
               
                SQLiteHelper.ExecuteNonQuery(StrBuilder.ToString());

                var CommandBuilder = new StringBuilder();
                // The column order here must match the order of the values appended below:
                // timestamp, then rows 1 to 6 of pack 8.
                CommandBuilder.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time formatted as year-month-day and 24-hour time, inside
                // single quotes.
                CommandBuilder.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Every value goes through SqlQuote before it is wrapped in quotes, and row 0, the
                // status, is not stored. The last value is written without a trailing comma so the
                // VALUES list closes correctly.
                CommandBuilder.AppendLine("'" + SqlQuote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                CommandBuilder.AppendLine("'" + SqlQuote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                CommandBuilder.AppendLine("'" + SqlQuote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                CommandBuilder.AppendLine("'" + SqlQuote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                CommandBuilder.AppendLine("'" + SqlQuote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                CommandBuilder.AppendLine("'" + SqlQuote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                CommandBuilder.AppendLine(");");

                // A positive return is treated as success; zero or a negative value shows the
                // failure notice.
                var result = SQLiteHelper.ExecuteNonQuery(CommandBuilder.ToString());

                if (result > 0)
                {
                    // The notice is shown directly, with no dispatcher call, because this command
                    // body is not run on a background task.
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success); 
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
               
            });

            packGroUp.HasConnect = true;
            // The pack's connect button is labelled with the literal "Reset" and sends the
            // B35_Wifi_Disable control category through the link.
            packGroUp.ConnectTitle = "Reset"; 

            packGroUp.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            var pack = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            list.Add(packGroUp);


            // Module-serial pack, list index 9, holding one text row that the write command
            // checks.
            var SNPackGroUp = new SystemSettingPack(BmsInstance);
            SNPackGroUp.IsHide = true;
            SNPackGroUp.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");

            var ModuleInfo3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            ModuleInfo3.IsText = true;
            ModuleInfo3.IsTextBox = true;
            SNPackGroUp.Configs.Add(ModuleInfo3);

            SNPackGroUp.HasRead = true;
            SNPackGroUp.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskmgr.StopPolling(true))
                        {
                            // Reads the cloud key of the selected pack through the link.
                            var pack = link.GetCloudKey(bms.SelectPack);
                            taskmgr.Transfer_Enqueue(pack);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            SNPackGroUp.HasWrite = true;
            SNPackGroUp.Write = new RelayCommand(() => {

                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // A serial longer than 13 characters is rejected with a notice, and
                        // exactly 13 is accepted. The check comes before StopPolling, so a
                        // rejected value leaves polling running.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // This code runs on a pool thread, so the notice is marshalled to the
                            // UI thread with CheckBeginInvokeOnUI; the title key is the resource
                            // key "写入参数".
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                        }
                        else
                        { 
                            if (taskmgr.StopPolling(true))
                            {
                                // SetCloudKey takes the serial from the BMS object, that is from
                                // row 0 of pack 9.
                                var pack = link.SetCloudKey(bms);
                                taskmgr.Transfer_Enqueue(pack);
                                taskmgr.ContinuePolling(true);
                            }
                        }
                    });
                }
                
            });
            list.Add(SNPackGroUp);

            // Bluetooth-name pack, list index 10. Although the button is its Read command, it
            // sends a frame that sets the name.
            var ModuleInfo5Pack = new SystemSettingPack(BmsInstance);
            ModuleInfo5Pack.IsHide = true;
            ModuleInfo5Pack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");

            var ModuleInfo5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            ModuleInfo5.IsText = true;
            ModuleInfo5.IsTextBox = true;
            ModuleInfo5Pack.Configs.Add(ModuleInfo5);

            var BlueToothName = new SystemConfig("rssi", 0, BmsInstance);
            BlueToothName.IsText = true;
            BlueToothName.IsTextBox = true;
            ModuleInfo5Pack.Configs.Add(BlueToothName);

            ModuleInfo5Pack.HasRead = true;
            ModuleInfo5Pack.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // SystemCfgs[10].Configs[0] is the Bluetooth name. An empty or null name
                        // only raises a notice.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            // Marshalled to the UI thread because this code runs on a pool task;
                            // no frame is sent and polling stays untouched.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show( ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                        }
                        else {

                            // The early return means that when polling cannot be stopped, nothing
                            // is sent and ContinuePolling is not called.
                            if (!taskmgr.StopPolling(true)) return;
                            var command = new SendPack();
                            // The same 103 value goes into the frame built by GenCommand and into
                            // command.Cmd, so the two stay consistent.
                            var cmd = (byte)103;
                            var buf = bms.SystemCfgs[10].Configs[0].SetStrValue;

                            // Payload layout is one length byte followed by the ASCII bytes of the
                            // name; for example "AB" gives [2, 0x41, 0x42]. Encoding.ASCII turns
                            // each non-ASCII character into '?', and a length over 255 wraps when
                            // cast to byte.
                            var tbuf = new byte[buf.Length + 1];
                            tbuf[0] = (byte)buf.Length;
                            var tbuf1 = Encoding.ASCII.GetBytes(buf);
                            Array.Copy(tbuf1, 0, tbuf, 1, tbuf1.Length);

                            // The payload is first wrapped with the B35_Zigbee_SetSendbule_name
                            // category code, then framed with the BMS address and 103.
                            var tcmd = GenB35CMD(tbuf, (int)ControlCategory.B35_Zigbee_SetSendbule_name);
                            var Cmd = GenCommand(tcmd, bms.Adr, cmd);


                            // The frame is assembled by hand here instead of being built by a link
                            // method, so both Command and Cmd must be set before it is queued.
                            command.Command = Cmd;
                            command.Cmd = cmd;
                            taskmgr.Transfer_Enqueue(command);

                            // Blocks this pool thread for 3 seconds after queuing, keeping polling
                            // stopped for that time before it resumes.
                            System.Threading.Thread.Sleep(3000);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            list.Add(ModuleInfo5Pack);

            // SSID pack, list index 11. Its Read command sends the same kind of frame as the
            // Bluetooth-name pack, but with a different category.
            var ModuleInfo3Pack = new SystemSettingPack(BmsInstance);
            ModuleInfo3Pack.IsHide = true;
            ModuleInfo3Pack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");

            var ModuleInfoName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            ModuleInfoName.IsText = true;
            ModuleInfoName.IsTextBox = true;
            ModuleInfo3Pack.Configs.Add(ModuleInfoName);

            var ModuleInfoRssi = new SystemConfig("rssi", 0, BmsInstance);
            ModuleInfoRssi.IsText = true;
            ModuleInfoRssi.IsTextBox = true;
            ModuleInfo3Pack.Configs.Add(ModuleInfoRssi);

            ModuleInfo3Pack.HasRead = true;
            ModuleInfo3Pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Row 0 of pack 11 is the SSID row; when it is empty the user gets a
                        // notice and no frame is sent.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                        }
                        else {

                            if (!taskmgr.StopPolling(true)) return;
                            var command = new SendPack();
                            var cmd = (byte)103;

                            // Uses the same length-prefixed ASCII layout as the Bluetooth name,
                            // one length byte then the text.
                            var buf = bms.SystemCfgs[11].Configs[0].SetStrValue;

                            var tbuf = new byte[buf.Length + 1];
                            tbuf[0] = (byte)buf.Length;
                            var tbuf1 = Encoding.ASCII.GetBytes(buf);
                            Array.Copy(tbuf1, 0, tbuf, 1, tbuf1.Length);

                            // Only the category differs from the Bluetooth-name frame:
                            // B35_Wifi_SetSendbule_name instead of B35_Zigbee_SetSendbule_name.
                            var tcmd = GenB35CMD(tbuf, (int)ControlCategory.B35_Wifi_SetSendbule_name);
                            var Cmd = GenCommand(tcmd, bms.Adr, cmd);


                            command.Command = Cmd;
                            command.Cmd = cmd;
                            taskmgr.Transfer_Enqueue(command);

                            // Keeps polling stopped for 3 seconds after the frame is queued, as
                            // the Bluetooth-name command does.
                            System.Threading.Thread.Sleep(3000);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            list.Add(ModuleInfo3Pack);

            // Network-connection pack, list index 12, with an ssid row (0) and a password row (1)
            // and only a connect button.
            var ModuleInfo4Pack = new SystemSettingPack(BmsInstance);
            ModuleInfo4Pack.IsHide = true;
            ModuleInfo4Pack.Title = "Connect Network";

            var ModuleInfoConfigName = new SystemConfig("ssid", 0, BmsInstance);
            ModuleInfoConfigName.IsText = true;
            ModuleInfoConfigName.IsTextBox = true;
            ModuleInfo4Pack.Configs.Add(ModuleInfoConfigName);

            var ModuleInfoConfigPwd = new SystemConfig("password", 0, BmsInstance);
            ModuleInfoConfigPwd.IsText = true;
            ModuleInfoConfigPwd.IsTextBox = true;
            ModuleInfo4Pack.Configs.Add(ModuleInfoConfigPwd);


            ModuleInfo4Pack.HasConnect = true;
            ModuleInfo4Pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The ssid is checked first and the password second, and each gets its own
                        // notice; the frame is sent only when both are non-empty.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show( ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                        }
                        else if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show( ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error); });
                        }
                        else
                        {
                            // If polling cannot be stopped, the command returns without sending
                            // and without resuming polling.
                            if (!taskmgr.StopPolling(true)) return;
                            var command = new SendPack();
                            var cmd = (byte)103;
                            var buf1 = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            var buf2 = bms.SystemCfgs[12].Configs[1].SetStrValue;

                            // The buffer holds two length-prefixed fields,
                            // [len1][ssid][len2][password], and is sized as the two lengths plus
                            // two length bytes. For example, "ab" and "xyz" give 2 + 3 + 2 = 7
                            // bytes: [2,'a','b',3,'x','y','z'].
                            var tbuf = new byte[buf1.Length + buf2.Length + 2];
                            tbuf[0] = (byte)buf1.Length;
                            var tbuf1 = Encoding.ASCII.GetBytes(buf1);
                            Array.Copy(tbuf1, 0, tbuf, 1, tbuf1.Length);

                            // The second length byte sits right after the first field, at index
                            // buf1.Length + 1, so the password bytes start at buf1.Length + 2.
                            tbuf[buf1.Length + 1] = (byte)buf2.Length;
                            var tbuf2 = Encoding.ASCII.GetBytes(buf2);
                            Array.Copy(tbuf2, 0, tbuf, buf1.Length + 2, tbuf2.Length);

                            // The two-field payload is wrapped with the B35_Zigbee_ConnectServer
                            // category and then framed with the BMS address and 103.
                            var tcmd = GenB35CMD(tbuf, (int)ControlCategory.B35_Zigbee_ConnectServer);
                            var Cmd = GenCommand(tcmd, bms.Adr, cmd);


                            command.Command = Cmd;
                            command.Cmd = cmd;
                            taskmgr.Transfer_Enqueue(command);

                            // Polling stays stopped for 3 seconds after the connect frame is
                            // queued before ContinuePolling is called.
                            System.Threading.Thread.Sleep(3000);
                            taskmgr.ContinuePolling(true);
                        }
                    });
                }
            });
            list.Add(ModuleInfo4Pack);

            
            // The list is returned in the order the packs were added, and that order is what the
            // SystemCfgs indexes used above depend on.
            return list;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQLite literal: null becomes an empty string and every
        /// single quote is doubled. For example, ab'c becomes ab''c, which the insert then wraps as
        /// 'ab''c'.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
