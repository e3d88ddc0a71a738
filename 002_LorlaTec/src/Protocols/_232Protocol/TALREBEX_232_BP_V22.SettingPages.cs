/*
 * Builds the settings pages for this protocol as eight titled groups of entries: voltage and
 * current calibration, battery count, current limiting, intermittent charge limit, pack capacity,
 * cycle count and product information. Each entry or group gets RelayCommands. When invoked, a
 * command resolves the BMS, ConfigManager, TaskManager and the CommunicationLink registered under
 * the selected protocol name, and does nothing unless the BMS is connected. Most commands then
 * start a background task that pauses polling, builds a SendPack, queues it with Transfer_Enqueue
 * and resumes polling. Three handlers read bms.SystemCfgs by position, and those positions match
 * the order in which this method adds groups and entries.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V22 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on each call, with groups in this order: voltage, current,
        /// battery count, current limit, intermittent charge, capacity, cycle and product info.
        /// Building the pages sends nothing to the device. Every device exchange happens later, and
        /// only when one of the attached commands is invoked.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Counting the Add calls below, position 1 is the current group and position 6 is the
            // cycle group. The reset and cycle handlers read bms.SystemCfgs at those same
            // positions, so reordering the Add calls would change which entry they touch.
            ObservableCollection<SystemSettingPack> observables = new ObservableCollection<SystemSettingPack>();

            //电压
            SystemSettingPack voltage = new SystemSettingPack(BmsInstance);
            voltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // The 0 and BmsInstance are passed to the SystemConfig constructor as given. The
            // command attached below does not use BmsInstance; it resolves the BMS again each time
            // it runs.
            SystemConfig sysConfig1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            sysConfig1.IsTextBox = true;
            sysConfig1.CanCalibration = true;
            // BootStrapper resolution happens when the command runs, not when the page is built.
            // The link therefore follows whatever protocol name ConfigManager holds at that
            // moment.
            sysConfig1.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                // If the BMS is not connected, the command returns without sending anything and
                // without reporting anything.
                if (bms.IsConnect)
                {
                    // StartNew lets the invoking thread return at once. The task is not awaited,
                    // so the command does not wait for the frame to be queued.
                    Task.Factory.StartNew(() =>
                    {
                        // The frame is built, queued and polling resumed only when StopPolling
                        // returns true. On false the task ends with nothing queued and
                        // ContinuePolling is never called.
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            // ContinuePolling is called as soon as Transfer_Enqueue returns, so
                            // polling resumes right after the frame is queued.
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            voltage.Configs.Add(sysConfig1);

            // Uses the same pause, enqueue and resume sequence as the base-voltage entry; only the
            // link method differs.
            SystemConfig sysConfig2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            sysConfig2.IsTextBox = true;
            sysConfig2.CanCalibration = true;
            sysConfig2.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            voltage.Configs.Add(sysConfig2);
            // Being added first makes the voltage group position 0 in the returned collection.
            observables.Add(voltage);

            //电流设置
            SystemSettingPack current = new SystemSettingPack(BmsInstance);
            current.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // This is entry 0 of the current group. Calibration and Reset both build their frame
            // with link.CalibrationChargingCurrent, but Reset first forces the stored value to 0.
            SystemConfig sysConfig3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            sysConfig3.CanCalibration = true;
            sysConfig3.IsTextBox = true;
            sysConfig3.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            // Reset reuses the calibration frame instead of a dedicated command, so resetting
            // means calibrating with a zero value.
            sysConfig3.CanReset = true;
            sysConfig3.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // By the order of the Add calls in this method,
                            // SystemCfgs[1].Configs[0] is the current group's first entry,
                            // sysConfig3. The zero is written only after StopPolling succeeds and
                            // before the frame is built. A failed pause therefore leaves the value
                            // unchanged and sends nothing.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            SendPack sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            current.Configs.Add(sysConfig3);

            // Zero-current entry offers calibration only, with no reset, and builds its frame with
            // link.CurrentZeroCalibration. It is added between the charge and discharge entries,
            // which puts the discharge entry at Configs[2].
            SystemConfig sysConfig4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            sysConfig4.IsTextBox = true;
            sysConfig4.CanCalibration = true;
            sysConfig4.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            current.Configs.Add(sysConfig4);

            // Discharge-current entry pairs a Calibration command with a Reset command, as the
            // charge entry does, using link.CalibrationDisChargingCurrent for both.
            SystemConfig sysConfig5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            sysConfig5.CanCalibration = true;
            sysConfig5.IsTextBox = true;
            sysConfig5.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            sysConfig5.CanReset = true;
            sysConfig5.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Configs[2] counts sysConfig3, sysConfig4 and then this entry, in Add
                            // order. If another entry were inserted before this one, the reset
                            // would zero a different value while still sending the discharge
                            // frame.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            current.Configs.Add(sysConfig5);

            // Adding the current group here makes it position 1, the index used by both reset
            // handlers above.
            observables.Add(current);

            //Bms-基础信息
            SystemSettingPack setting_base = new SystemSettingPack(BmsInstance);
            setting_base.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // Battery-count entry is write-only. link.SetNumberOfBattery receives the whole
            // resolved BMS rather than a single value.
            SystemConfig sysConfig7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            sysConfig7.IsTextBox = true;
            sysConfig7.CanWrite = true;
            sysConfig7.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            setting_base.Configs.Add(sysConfig7);
            // Adding the battery-count group makes it position 2.
            observables.Add(setting_base);
            //Bms-限流参数
            SystemSettingPack setting_limit = new SystemSettingPack(BmsInstance);
            setting_limit.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig sysConfig8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // SetItemSource receives 1, 1 and 350 as given. The write command applies no range
            // check of its own before sending.
            sysConfig8.SetItemSource(1, 1, 350);
            sysConfig8.CanWrite = true;
            sysConfig8.IsTextBox = true;
            sysConfig8.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The write passes the whole BMS to link.SetCurrentLimitParameters,
                            // while the read below passes only the selected pack.
                            SendPack sendPack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            sysConfig8.CanRead = true;
            sysConfig8.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Passing bms.SelectPack builds the read request from whichever pack
                            // is selected when the command runs.
                            SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            setting_limit.Configs.Add(sysConfig8);
            //Bms-限流档位
            SystemConfig sysConfig9 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"),0);
            sysConfig9.SetItemSource(5, 1, 100);
            // The entry is shown as a checkbox, and its boolean BValue decides which control
            // category the write sends.
            sysConfig9.IsCheckBox = true;
            sysConfig9.CanWrite = true;
            sysConfig9.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The value is read through GlobalMaster by key rather than from
                            // sysConfig9 directly. In the ternary, true selects the first
                            // ControlCategory member and false the second.
                            var value = GlobalMaster.GetSystemConfig("0x99_0809").BValue;
                            // ControlCommand is this protocol's own method rather than a
                            // CommunicationLink method. This write therefore does not need
                            // ConfigManager or the link, and it targets bms.SelectPack.
                            SendPack sendPack = ControlCommand(value?ControlCategory.限流保护开启: ControlCategory.关闭限流保护,bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            sysConfig9.CanRead = true;
            // Read neither pauses polling nor builds a frame. It only sets this protocol's
            // DefaultStatus to true on a background task, and it still runs only while the BMS is
            // connected.
            sysConfig9.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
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
            setting_limit.Configs.Add(sysConfig9);
            // The limit group holds both the limit-current entry and the checkbox entry, and
            // becomes position 3.
            observables.Add(setting_limit);
            //Bms-充电限制
            SystemSettingPack setting_limitCharge = new SystemSettingPack(BmsInstance);
            setting_limitCharge.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig sysConfig10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // This is the only combo-box entry. SetItemSource receives 75, 1 and 96 as given, and
            // the write sends whatever the BMS holds, with no extra check.
            sysConfig10.IsComboBox = true;
            sysConfig10.SetItemSource(75, 1, 96);
            sysConfig10.CanWrite = true;
            sysConfig10.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // link.SetCapacityReleasePercentage receives the whole BMS, so the
                            // value it sends comes from the BMS state rather than from this
                            // lambda.
                            SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            setting_limitCharge.Configs.Add(sysConfig10);
            // The intermittent-charge group becomes position 4.
            observables.Add(setting_limitCharge);
            //pack信息
            SystemSettingPack setting_electric = new SystemSettingPack(BmsInstance);
            setting_electric.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity entries have no commands of their own. Reading and writing are
            // attached to the whole group, so one Write builds a single frame through
            // link.SetPACKCapacityInfo from the BMS.
            SystemConfig sysConfig11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            sysConfig11.IsTextBox = true;
            setting_electric.Configs.Add(sysConfig11);
            SystemConfig sysConfig12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            sysConfig12.IsTextBox = true;
            setting_electric.Configs.Add(sysConfig12);
            SystemConfig sysConfig13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            sysConfig13.IsTextBox = true;
            setting_electric.Configs.Add(sysConfig13);

            // Group-level flags and commands are set here in place of per-entry CanRead and
            // CanWrite.
            setting_electric.HasRead = true;
            setting_electric.HasWrite = true;
            setting_electric.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack sendPack = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            setting_electric.Read = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Like the other reads, this one passes bms.SelectPack, so the request
                            // is built for the selected pack only.
                            SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // The capacity group becomes position 5.
            observables.Add(setting_electric);

            //循环
            SystemSettingPack setting_cycle = new SystemSettingPack(BmsInstance);
            setting_cycle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig sysConfig14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The arguments 0 and 65535 match the bounds that the Write handler checks before
            // sending.
            sysConfig14.SetItemSource(0, 1, 65535);
            sysConfig14.IsTextBox = true;
            sysConfig14.CanWrite = true;
            sysConfig14.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range check runs on the invoking thread before the connection check, reading
                // group 6, entry 0, which by Add order is sysConfig14. The upper bound is a strict
                // less-than: 65534 passes and the frame is sent, but 65535 fails and the command
                // returns silently.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // link.SetNumberOfCharges receives the whole BMS, whose value has
                                // already passed the range check above.
                                SendPack sendPack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }
            });
            setting_cycle.Configs.Add(sysConfig14);
            // Adding the cycle group makes it position 6, the index the range check above depends
            // on.
            observables.Add(setting_cycle);

            //产品信息设置
            SystemSettingPack setting_productInfo = new SystemSettingPack(BmsInstance);
            setting_productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // IsText is set alongside IsTextBox on both product-info entries, unlike the numeric
            // entries above. The BMS and PACK product information are written by separate link
            // methods.
            SystemConfig sysConfig15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            sysConfig15.IsText =true;
            sysConfig15.IsTextBox = true;
            sysConfig15.CanWrite = true;
            sysConfig15.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The BMS product information is written through
                            // link.SetBMSProductInformation with the whole resolved BMS.
                            SendPack sendPack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            setting_productInfo.Configs.Add(sysConfig15);
            SystemConfig sysConfig16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            sysConfig16.IsText = true;
            sysConfig16.IsTextBox = true;
            sysConfig16.CanWrite = true;
            sysConfig16.CanWrite = true;
            sysConfig16.Write = new GalaSoft.MvvmLight.Command.RelayCommand(delegate
            {
                var bms = BootStrapper.Resolve<BMS>();
                ConfigManager manager = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(manager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The pack product information uses link.SetPACKProductInformation,
                            // with the same pause, enqueue and resume sequence.
                            SendPack sendPack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            setting_productInfo.Configs.Add(sysConfig16);
            observables.Add(setting_productInfo);
            // The caller receives the eight groups in Add order, positions 0 through 7; this
            // method keeps no reference to the collection.
            return observables;
        }
    }
}
