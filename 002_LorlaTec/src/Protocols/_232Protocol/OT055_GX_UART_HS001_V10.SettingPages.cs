/*
 * Builds the settings pages for this RS232 protocol. GenSettingPack adds groups of fields from
 * commands 0xD1 to 0xE1 to the base BMS parameter pages. GenSystemSettingPack builds system pages
 * for calibration, limits, capacity, cycle count, product info and the wireless module. Most
 * buttons get a RelayCommand that resolves BMS, ConfigManager, TaskManager and the selected
 * CommunicationLink from BootStrapper, then, on a background task, pauses polling, enqueues one
 * frame and resumes polling. Handlers read input back from SystemCfgs by position, which matches
 * the order packs and configs are added here. The module pages build frames with GenB35CMD and
 * GenCommand, and one Write stores module details in SQLite.
 */
using GX = LorlaTec.Common.GlobalMaster;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Service;
using Autofac;
using LorlaTec.Model.Setting;
using LorlaTec.Interface;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT055_GX_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Module sub-commands wrapped by GenB35CMD; the codes the sibling protocols send for the same settings.
        /// </summary>
        private enum B35CMD
        {
            /// <summary>
            /// The payload for this sub-command holds the SSID and then the password, each preceded
            /// by its own length byte, as built by the Connect Network page's Connect button.
            /// </summary>
            ConnectWIFI = 0x0F03,
            /// <summary>
            /// The payload is one length byte followed by the ASCII name. It is sent by the Read
            /// button of the Bluetooth name page.
            /// </summary>
            BlueToothName = 0x0F04,
            /// <summary>
            /// Same single length-prefixed layout as BlueToothName, carrying the text typed on the
            /// SSID page.
            /// </summary>
            SSID = 0x0F05,
        }



        /// <summary>
        /// 参数页：0xD1~0xD7 各带回的一值一延时、0xD9 与 0xDB 各两值（BmsCfgs[4]），0xDD 与 0xE1 末尾的延时与温度（[5]），0xDF 末尾的延时与温度（[6]）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // Starts from the pages the base protocol produces. Every group below is added to this
            // same collection, which is then returned.
            var packs = base.GenSettingPack();
            // SelectMany keeps command order, and each of 0xD1, 0xD3, 0xD5 and 0xD7 contributes
            // its (5, 1, false) call and then its (6, 1) call. The result is D1/5, D1/6, D3/5,
            // D3/6 and so on through D7/6, followed by the (4, 2) calls for 0xD9 and then 0xDB,
            // all in one group titled "0xD1~0xDB".
            AddBmsGroup(packs, "0xD1~0xDB", false, new byte[] { 0xD1, 0xD3, 0xD5, 0xD7 }.SelectMany(cmd => FrameRows("0xD1~0xDB", cmd, 5, 1, false).Concat(FrameRows("0xD1~0xDB", cmd, 6, 1)))
                .Concat(FrameRows("0xD1~0xDB", 0xD9, 4, 2)).Concat(FrameRows("0xD1~0xDB", 0xDB, 4, 2)).ToArray());
            // 0xDD and 0xDF each get their own group, titled by their hex code: cmd 0xDD formats
            // with X2 as "0xDD". Both use calls (7, 2), (9, 2, false) and (11, 2) in that order.
            foreach (byte cmd in new byte[] { 0xDD, 0xDF })
            {
                var rows = FrameRows($"0x{cmd:X2}", cmd, 7, 2).Concat(FrameRows($"0x{cmd:X2}", cmd, 9, 2, false)).Concat(FrameRows($"0x{cmd:X2}", cmd, 11, 2));
                // Only the 0xDD group also takes the 0xE1 calls (4, 1), (5, 1, false) and (6, 1).
                // So the 0xE1 fields appear under the 0xDD title and have no group of their own.
                if (cmd == 0xDD)
                {
                    rows = rows.Concat(FrameRows("0xDD", 0xE1, 4, 1)).Concat(FrameRows("0xDD", 0xE1, 5, 1, false)).Concat(FrameRows("0xDD", 0xE1, 6, 1));
                }
                // ToArray runs the deferred Concat chain once, so AddBmsGroup receives a fixed
                // array rather than the lazy sequence.
                AddBmsGroup(packs, $"0x{cmd:X2}", false, rows.ToArray());
            }
            return packs;
        }

        /// <summary>
        /// Adds thirteen packs in a fixed order: voltage 0, current 1, battery count 2, start-up
        /// current 3, intermittent charge 4, capacity 5, cycles 6, product info 7, then the hidden
        /// module pages for info 8, serial 9, Bluetooth name 10, SSID 11 and network connection 12.
        /// The SystemCfgs indexes used inside the handlers match these positions, so inserting or
        /// reordering packs moves them relative to those indexes.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> pcks = new ObservableCollection<SystemSettingPack>();
            // BmsInstance is passed to every pack and config built here except gear_cfg, which
            // uses the keyed constructor instead.
            SystemSettingPack voltage_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")
            };
            // The base-voltage entry only calibrates: no Write or Read is set, and its button
            // sends CalibrationReferenceVoltage.
            SystemConfig base_v = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true, };
            // Dependencies are resolved when the button is pressed, not when the page is built. So
            // the link follows whatever protocol name ConfigManager holds at that moment.
            base_v.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                // When the BMS is not connected, the press does nothing and shows no message.
                if (bms.IsConnect)
                {
                    // The work runs on a thread-pool task, so the command returns before the frame
                    // is built or queued.
                    var task = Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be paused, the press is abandoned: no frame is built
                        // and ContinuePolling is not called.
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        // The frame is built and queued only while polling is paused. Polling
                        // resumes as soon as Transfer_Enqueue returns, not when a reply is
                        // handled.
                        var package = link.CalibrationReferenceVoltage(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            voltage_cfg.Configs.Add(base_v);
            // Total-voltage calibration follows the same pause, enqueue and resume sequence, using
            // CalibrationTotalVoltage.
            SystemConfig total_v = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true, };
            total_v.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.CalibrationTotalVoltage(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            voltage_cfg.Configs.Add(total_v);
            pcks.Add(voltage_cfg);
            SystemSettingPack current_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current")
            };

            // Charge current has both calibrate and reset. Both send CalibrationChargingCurrent
            // and differ only in the value written before the frame is built.
            SystemConfig charge_cur_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance) { CanCalibration = true, IsTextBox = true, };
            charge_cur_cfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.CalibrationChargingCurrent(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            charge_cur_cfg.CanReset = true;
            // Reset runs the same connected check and the same polling sequence as calibration.
            charge_cur_cfg.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        // SystemCfgs[1].Configs[0] is charge_cur_cfg, the first entry of the
                        // current pack. Any value typed there is replaced by 0 before the
                        // calibration frame is built from bms.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var package = link.CalibrationChargingCurrent(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            // The zero-current entry only calibrates, sending CurrentZeroCalibration. It sits at
            // Configs[1], between the charge and discharge entries.
            SystemConfig zero_cur_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true, };
            zero_cur_cfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.CurrentZeroCalibration(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            // Discharge current mirrors the charge entry: calibrate and reset both send
            // CalibrationDisChargingCurrent.
            SystemConfig discur_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true, };
            discur_cfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.CalibrationDisChargingCurrent(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            discur_cfg.CanReset = true;
            discur_cfg.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        // Configs[2] is discur_cfg because zero_cur_cfg takes Configs[1]. Adding
                        // an entry to the current pack ahead of these would change which field
                        // this reset clears to 0.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var package = link.CalibrationDisChargingCurrent(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            // This add order fixes the indexes the two reset handlers rely on: 0 is charge, 1 is
            // zero and 2 is discharge.
            current_cfg.Configs.Add(charge_cur_cfg);
            current_cfg.Configs.Add(zero_cur_cfg);
            current_cfg.Configs.Add(discur_cfg);
            pcks.Add(current_cfg);

            SystemSettingPack num_battery_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")
            };
            // The battery-count entry only writes, sending SetNumberOfBattery built from the whole
            // bms.
            SystemConfig num_battery_cfg_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance) { IsTextBox = true, CanWrite = true, };
            num_battery_cfg_0.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.SetNumberOfBattery(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            num_battery_cfg.Configs.Add(num_battery_cfg_0);
            pcks.Add(num_battery_cfg);
            SystemSettingPack start_cur_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting")
            };

            // The start-up current entry writes with SetCurrentLimitParameters(bms) and reads with
            // ReadCurrentLimitParameters, which receives only the selected pack.
            SystemConfig startUp_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance) { IsTextBox = true, CanWrite = true, CanRead = true };
            startUp_cfg.SetItemSource(1, 1, 350);
            startUp_cfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.SetCurrentLimitParameters(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            startUp_cfg.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.ReadCurrentLimitParameters(bms.SelectPack);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            // The limit-gear entry is created with the key "0x99_0809" and a GX resource title.
            // Write finds it again by that key, not through SystemCfgs, so its position in the
            // pack does not matter.
            SystemConfig gear_cfg = new SystemConfig("0x99_0809", GX.GetStringResourceByKey("SysConfig_LimitGear"), 0) { IsCheckBox = true, CanWrite = true, CanRead = true };
            gear_cfg.SetItemSource(5, 1, 100);
            gear_cfg.Write = new RelayCommand(() =>
            {

                var bms = BootStrapper.Resolve<BMS>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        // A checked box (BValue true) sends LimitGearEnable and an unchecked one
                        // sends LimitGearDisable. The frame is built by this protocol's own
                        // ControlCommand, not the resolved link's.
                        var package = ControlCommand(GX.GetSystemConfig("0x99_0809").BValue ? ControlCategory.LimitGearEnable : ControlCategory.LimitGearDisable, bms.SelectPack);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            // Read sends no frame and does not pause polling. It only sets DefaultStatus to true
            // on a background task, and only while the BMS is connected.
            gear_cfg.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        this.DefaultStatus = true;
                    });
                }
            });
            start_cur_cfg.Configs.Add(startUp_cfg);
            start_cur_cfg.Configs.Add(gear_cfg);
            pcks.Add(start_cur_cfg);

            SystemSettingPack button_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting")
            };
            // The intermittent-charge limit is a combo box, written with
            // SetCapacityReleasePercentage.
            SystemConfig left_limit_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance) { IsComboBox = true, CanWrite = true };
            left_limit_cfg.SetItemSource(75, 1, 96);
            left_limit_cfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.SetCapacityReleasePercentage(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            button_cfg.Configs.Add(left_limit_cfg);
            pcks.Add(button_cfg);

            SystemSettingPack capacity_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity")
            };

            // The three capacity fields have no commands of their own. The pack-level Read and
            // Write set below cover all of them at once.
            SystemConfig remain_cap_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };
            capacity_cfg.Configs.Add(remain_cap_cfg);
            SystemConfig full_cap_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };
            capacity_cfg.Configs.Add(full_cap_cfg);
            SystemConfig design_cap_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };
            capacity_cfg.Configs.Add(design_cap_cfg);
            capacity_cfg.HasRead = true;
            capacity_cfg.HasWrite = true;
            capacity_cfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        // One SetPACKCapacityInfo frame is built from bms. Read uses
                        // GetPACKCapacityInfo for the selected pack only.
                        var package = link.SetPACKCapacityInfo(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            });
            capacity_cfg.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.GetPACKCapacityInfo(bms.SelectPack);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            }
            );
            pcks.Add(capacity_cfg);
            SystemSettingPack cycle_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle")
            };
            SystemConfig cycle_cfg_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance) { IsTextBox = true, CanWrite = true, };
            cycle_cfg_0.SetItemSource(0, 1, 65535);
            cycle_cfg_0.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6].Configs[0] is cycle_cfg_0. The guard accepts 0 through 65534, so
                // 1200 passes, while 65535 fails the strict less-than and is dropped with no
                // message, before any service is resolved.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var config_mgr = BootStrapper.Resolve<ConfigManager>();
                    var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            if (!tasks_mgr.StopPolling())
                            {
                                return;
                            }
                            var package = link.SetNumberOfCharges(bms);
                            tasks_mgr.Transfer_Enqueue(package);
                            tasks_mgr.ContinuePolling();
                        });
                    }
                }

            });
            cycle_cfg.Configs.Add(cycle_cfg_0);
            pcks.Add(cycle_cfg);

            // 产品信息
            SystemSettingPack product_cfg = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")
            };
            var conifg_mgr = BootStrapper.Resolve<ConfigManager>();
            // The BMS and PACK product-info entries are text fields that only write, through
            // SetBMSProductInformation and SetPACKProductInformation respectively.
            SystemConfig bms_production_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            { IsText = true, IsTextBox = true, CanWrite = true };
            bms_production_cfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.SetBMSProductInformation(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            }); ;
            product_cfg.Configs.Add(bms_production_cfg);
            SystemConfig pace_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            { IsText = true, IsTextBox = true, CanWrite = true };
            pace_cfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.SetPACKProductInformation(bms);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
            }); ;
            product_cfg.Configs.Add(pace_cfg);
            pcks.Add(product_cfg);

            // A hidden module-info pack. After the status line at Configs[0], the entries for MAC,
            // firmware, license, rssi, ssid and password sit at Configs[1] to Configs[6], the
            // positions the Write handler stores.
            SystemSettingPack b35info_pack = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo") };
            SystemConfig current_cfg_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance) { IsText = true, IsTextBox = true, };
            b35info_pack.Configs.Add(current_cfg_0);
            SystemConfig mac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(mac);
            SystemConfig firmware_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(firmware_cfg);
            SystemConfig license = new SystemConfig("license", 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(license);
            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(rssi);
            SystemConfig ssid_0 = new SystemConfig("ssid", 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(ssid_0);
            SystemConfig password = new SystemConfig("password", 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(password);
            b35info_pack.HasRead = true;
            b35info_pack.HasWrite = true;
            b35info_pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        // Read asks the device for the module values through GetSpecialPara for
                        // the selected pack.
                        var package = link.GetSpecialPara(bms.SelectPack);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();

                    });
                }
            });
            // Write does not talk to the device and does not check IsConnect. It logs the entered
            // module details to the local SQLite table ModelTestInfoTable.
            b35info_pack.Write = new RelayCommand(() =>
            {
                StringBuilder sqlCommand = new StringBuilder();
                // IF NOT EXISTS lets the create statement run on every press. Each press then
                // appends one new row with an autoincrement Id.
                sqlCommand.AppendLine(@"CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sqlCommand.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sqlCommand.AppendLine("`date_time` DATE NOT NULL,");
                sqlCommand.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sqlCommand.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sqlCommand.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sqlCommand.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sqlCommand.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sqlCommand.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sqlCommand.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(sqlCommand.ToString());
                StringBuilder sContent = new StringBuilder();
                sContent.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time in the form yyyy-MM-dd HH:mm:ss, quoted as a text
                // literal.
                sContent.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Values are spliced into the SQL text after SqlText doubles any single quote.
                // MacAddress through Password take Configs[1] through Configs[6] in that order,
                // and the status line at Configs[0] is not stored.
                sContent.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sContent.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sContent.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sContent.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sContent.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sContent.AppendLine("'" + SqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sContent.AppendLine(");");
                // The success notice appears only when ExecuteNonQuery reports at least one
                // affected row. A result of zero shows the Fault notice instead.
                if (SQLiteHelper.ExecuteNonQuery(sContent.ToString()) > 0)
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3,
                            Panuon.UI.Silver.MessageBoxIcon.Success);
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3,
                        Panuon.UI.Silver.MessageBoxIcon.Error);
            });
            // The pack's connect button is relabelled "Reset" and sends
            // ControlCategory.B35_Wifi_Disable through the link for the selected pack.
            b35info_pack.HasConnect = true;
            b35info_pack.ConnectTitle = "Reset";

            b35info_pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        var package = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    });
                }
                ;
            });
            pcks.Add(b35info_pack);

            // The variable is reused for the next page. The previous pack is already in pcks, so
            // reassigning the variable leaves that page unchanged.
            b35info_pack = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN") };
            SystemConfig mid_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(mid_cfg);
            b35info_pack.HasRead = true;
            b35info_pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (!tasks_mgr.StopPolling())
                        {
                            return;
                        }
                        // Read requests the stored serial with GetCloudKey for the selected pack.
                        var package = link.GetCloudKey(bms.SelectPack);
                        tasks_mgr.Transfer_Enqueue(package);
                        tasks_mgr.ContinuePolling();
                    }); ;
                }
            });
            b35info_pack.HasWrite = true;
            b35info_pack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        // The serial is limited to 13 characters: 13 passes and 14 shows
                        // LengthErr. The check runs before StopPolling, so rejected input never
                        // pauses polling. The notice goes through DispatcherHelper because this
                        // code runs on a pool thread.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3,
                            Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!tasks_mgr.StopPolling())
                            {
                                return;
                            }
                            // SetCloudKey builds the write frame from bms, reading the serial from
                            // SystemCfgs[9].Configs[0].
                            var package = link.SetCloudKey(bms);
                            tasks_mgr.Transfer_Enqueue(package);
                            tasks_mgr.ContinuePolling();
                        }

                    });
                }
            });
            pcks.Add(b35info_pack);

            // Hidden page for setting the module's Bluetooth name. Its text entry is
            // SystemCfgs[10].Configs[0].
            b35info_pack = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName") };
            SystemConfig blueToothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(blueToothName);
            SystemConfig rssi_0 = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(rssi_0);
            b35info_pack.HasRead = true;
            // Although it is the Read button, this handler builds a frame that carries the typed
            // name to the module.
            b35info_pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        // An empty name only shows a prompt on the UI thread; polling is never
                        // touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3,
                                Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            // Unlike most handlers here, this ignores the StopPolling result, so
                            // the frame is queued even if pausing failed.
                            tasks_mgr.StopPolling();
                            var package = new SendPack();
                            // 0x67 is the outer command for all three module pages; the B35CMD
                            // sub-command inside distinguishes them.
                            byte cmd = 0x67;
                            var ssid = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is a length byte followed by the ASCII bytes, so "AB"
                            // gives { 0x02, 0x41, 0x42 }. ASCII encoding yields one byte per char,
                            // turning non-ASCII characters into '?', so the copy fills exactly
                            // Length bytes. The (byte) cast keeps only the low eight bits of the
                            // length.
                            byte[] data_pack = new byte[ssid.Length + 1];
                            data_pack[0] = (byte)ssid.Length;
                            var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(ssidBytes, 0, data_pack, 1, ssidBytes.Length);
                            // GenB35CMD wraps the payload with sub-command 0x0F04. GenCommand then
                            // frames it under 0x67 for address bms.Adr, and the SendPack carries
                            // both the bytes and the command code.
                            var detail = GenB35CMD(data_pack, (int)B35CMD.BlueToothName);
                            var bytes = GenCommand(detail, bms.Adr, cmd);
                            package.Command = bytes;
                            package.Cmd = cmd;
                            tasks_mgr.Transfer_Enqueue(package);
                            // Polling stays paused for three seconds after the frame is queued,
                            // blocking this pool thread, and only then resumes.
                            System.Threading.Thread.Sleep(3000);
                            tasks_mgr.ContinuePolling();
                        }

                    });

                }
            });
            pcks.Add(b35info_pack);

            // Hidden SSID page; its text entry is SystemCfgs[11].Configs[0].
            b35info_pack = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("ForSSID") };
            SystemConfig ssid_cfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(ssid_cfg);
            SystemConfig rssi_1 = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(rssi_1);
            b35info_pack.HasRead = true;
            b35info_pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        // An empty SSID only prompts, so nothing is paused or sent.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3,
                                Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            tasks_mgr.StopPolling();
                            var package = new SendPack();
                            byte cmd = 0x67;
                            // Same layout as the Bluetooth page but with sub-command 0x0F05:
                            // "home" gives { 0x04, 'h', 'o', 'm', 'e' }.
                            var ssid = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] data_pack = new byte[ssid.Length + 1];
                            data_pack[0] = (byte)ssid.Length;
                            // 赋值值
                            var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(ssidBytes, 0, data_pack, 1, ssidBytes.Length);

                            // 生成实体包
                            var detail = GenB35CMD(data_pack, (int)B35CMD.SSID);
                            var bytes = GenCommand(detail, bms.Adr, cmd);
                            package.Command = bytes;
                            package.Cmd = cmd;
                            tasks_mgr.Transfer_Enqueue(package);
                            System.Threading.Thread.Sleep(3000);
                            tasks_mgr.ContinuePolling();
                        }

                    });

                }
            });
            pcks.Add(b35info_pack);
            // The title is a literal English string, unlike the resource-keyed titles elsewhere.
            // Its two entries are SystemCfgs[12].Configs[0] for ssid and Configs[1] for password.
            b35info_pack = new SystemSettingPack(BmsInstance) { IsHide = true, Title = "Connect Network" };
            SystemConfig ssid_1 = new SystemConfig("ssid", 0, BmsInstance) { IsText = true, IsTextBox = true };
            SystemConfig password_0 = new SystemConfig("password", 0, BmsInstance) { IsText = true, IsTextBox = true };
            b35info_pack.Configs.Add(ssid_1);
            b35info_pack.Configs.Add(password_0);
            b35info_pack.HasConnect = true;
            b35info_pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config_mgr = BootStrapper.Resolve<ConfigManager>();
                var tasks_mgr = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config_mgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        // The ssid is checked before the password, so with both empty only the
                        // ssid prompt appears.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3,
                                Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3,
                                Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            tasks_mgr.StopPolling();
                            var package = new SendPack();
                            byte cmd = 0x67;
                            var ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            var password_1 = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // The buffer holds two length bytes plus both strings: ssid "ab" and
                            // password "123" give 2 + 3 + 2 = 7 bytes, { 0x02, 'a', 'b', 0x03,
                            // '1', '2', '3' }.
                            byte[] data_pack = new byte[ssid.Length + password_1.Length + 2];
                            data_pack[0] = (byte)ssid.Length;
                            // 赋值值
                            var ssidBytes = Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(ssidBytes, 0, data_pack, 1, ssidBytes.Length);
                            // The password's length byte sits right after the ssid bytes, at index
                            // ssid.Length + 1, and the password starts at ssid.Length + 2.
                            data_pack[ssid.Length + 1] = (byte)password_1.Length;
                            var passWordBytes = Encoding.ASCII.GetBytes(password_1);
                            Array.Copy(passWordBytes, 0, data_pack, ssid.Length + 2, passWordBytes.Length);
                            // 生成实体包
                            var detail = GenB35CMD(data_pack, (int)B35CMD.ConnectWIFI);
                            var bytes = GenCommand(detail, bms.Adr, cmd);
                            package.Command = bytes;
                            package.Cmd = cmd;
                            tasks_mgr.Transfer_Enqueue(package);
                            System.Threading.Thread.Sleep(3000);
                            tasks_mgr.ContinuePolling();
                        }
                    });

                }
            });
            pcks.Add(b35info_pack);

            return pcks;
        }

        /// <summary>
        /// Maps null to an empty string so the NOT NULL columns receive '' and never null. Doubling
        /// each single quote keeps a value such as it's inside its quoted literal as it''s.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }


    }
}
