/*
 * Builds the system-settings pages for this RS232 protocol as an ordered list of titled setting
 * packs, each holding labelled SystemConfig entries whose calibrate, reset, read and write
 * commands send packets to the device. Most commands resolve the BMS, ConfigManager, TaskManager
 * and the CommunicationLink named by the selected protocol when they run, then check the
 * connection. If connected, they start a background task that pauses polling, enqueues one packet
 * built from the current BMS state, and resumes polling. Reset and range-check handlers reach
 * entries through bms.SystemCfgs by pack and entry index, and those indexes match the order built
 * here. One entry uses a shared GlobalMaster key and this class's own ControlCommand instead of
 * the resolved link.
 */
using Aspose.Cells;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V16 : RS232Protocal
    {

        /// <summary>
        /// Returns a new collection on each call, with packs added in this order: voltage, current,
        /// battery count, start-up current limit, intermittent charge, capacity, cycle count,
        /// product info. That gives them indexes 0 to 7, which is why reordering the regions below
        /// would change which entries the index-based handlers touch.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> settingPacks = new ObservableCollection<SystemSettingPack>();

            #region 电压
            // Pack 0: both voltage entries are editable text boxes that offer calibration only,
            // with no read, write or reset.
            SystemSettingPack voltagePack = new SystemSettingPack(BmsInstance);
            voltagePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            SystemConfig base_Voltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            base_Voltage.IsTextBox = true;
            base_Voltage.CanCalibration = true;
            // Every calibrate, reset and write handler in this method follows this shape,
            // differing only in which packet-building method is called.
            base_Voltage.Calibration = new RelayCommand(() =>
            {
                // Services are resolved when the command runs, not when the page is built, so the
                // packet comes from whichever protocol is selected at click time rather than from
                // this instance.
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                // Checked on the calling thread before any task is started; when the BMS is
                // disconnected the command does nothing and gives no feedback.
                if (bms.IsConnect)
                {
                    // Runs the stop, enqueue and resume sequence off the thread that raised the
                    // command.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling returns false, no packet is built and ContinuePolling is
                        // never called, so the polling state is left to TaskManager.
                        if (taskManager.StopPolling(true))
                        {
                            // The packet is built from the whole BMS object, so it carries
                            // whatever values the user has entered on the settings entries at this
                            // moment.
                            var pack = protocal.CalibrationReferenceVoltage(bms);
                            // The packet is only queued, and polling resumes straight after,
                            // without waiting for a device reply.
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            voltagePack.Configs.Add(base_Voltage);

            // Same flow as the base voltage entry, but it sends the total-voltage calibration
            // packet.
            SystemConfig total_Voltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            total_Voltage.IsTextBox = true;
            total_Voltage.CanCalibration = true;
            total_Voltage.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var pack = protocal.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            voltagePack.Configs.Add(total_Voltage);
            settingPacks.Add(voltagePack);
            #endregion

            #region 电流
            // Pack 1 holds charge, zero and discharge current in that order, giving them entry
            // indexes 0, 1 and 2, which the reset handlers below hard-code.
            SystemSettingPack currect = new SystemSettingPack(BmsInstance);
            currect.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            SystemConfig charge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            charge.CanCalibration = true;
            charge.IsTextBox = true;
            // Sends the charge-current calibration using the value currently held in this entry.
            charge.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var pack = protocal.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            // Only the charge and discharge entries get a reset button; zero-current calibration
            // has none.
            charge.CanReset = true;
            // Reset is calibration with a value of zero. It overwrites the entry's value and then
            // sends the same packet the Calibration command sends.
            charge.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // SystemCfgs[1].Configs[0] is this charge entry by position. The zero
                            // has to be written before the packet is built so the packet carries
                            // it, and the value the user had typed is lost.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var pack = protocal.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            currect.Configs.Add(charge);

            // Sends a dedicated zero-current calibration packet and takes no reset, so it sits
            // between the charge and discharge entries without a Reset command.
            SystemConfig zero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zero.IsTextBox = true;
            zero.CanCalibration = true;
            zero.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // A different protocol call from the charge and discharge
                            // calibrations, though it is queued and polling is resumed in the same
                            // way.
                            var pack = protocal.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            currect.Configs.Add(zero);

            // Mirrors the charge entry, with both a calibration and a zero-value reset, but uses
            // the discharge-current packet.
            SystemConfig discharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            discharge.CanCalibration = true;
            discharge.IsTextBox = true;
            discharge.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var pack = protocal.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            discharge.CanReset = true;
            discharge.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Index 2, because the zero-current entry occupies index 1 in this
                            // pack.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var pack = protocal.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            currect.Configs.Add(discharge);
            settingPacks.Add(currect);
            #endregion

            #region BMS
            // Pack 2 holds a single write-only text box for the battery count.
            SystemSettingPack bmsPack = new SystemSettingPack(BmsInstance);
            bmsPack.Title =  ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            SystemConfig pace = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            pace.IsTextBox = true;
            pace.CanWrite = true;
            pace.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Built from the full BMS object, so the count comes from the entry's
                            // current value.
                            var pack = protocal.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            bmsPack.Configs.Add(pace);
            settingPacks.Add(bmsPack);
            #endregion

            #region 限流

            // Pack 3 mixes two entry styles: a text box handled through the resolved protocol, and
            // a check box handled through GlobalMaster and this class's ControlCommand.
            SystemSettingPack clampPack = new SystemSettingPack(BmsInstance);
            clampPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            SystemConfig limitStartCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            limitStartCurrent.SetItemSource(1, 1, 350);
            limitStartCurrent.CanWrite = true;
            limitStartCurrent.IsTextBox = true;
            // Writes the start-up current limit by sending the current-limit parameters packet
            // built from the BMS state.
            limitStartCurrent.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var pack = protocal.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }

            });
            // Unlike the writes, which take the whole BMS, the read request takes only
            // bms.SelectPack, so it addresses the selected pack and carries no entered values.
            limitStartCurrent.CanRead = true;
            limitStartCurrent.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var pack = protocal.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            clampPack.Configs.Add(limitStartCurrent);

            // Built with a string key and a GlobalMaster resource rather than BmsInstance. The
            // Write handler looks the entry up again by the same key, so the two strings must stay
            // identical.
            SystemConfig limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGear.SetItemSource(5, 1, 100);

            // As a check box, its state is read back through BValue instead of a numeric SetValue.
            limitGear.IsCheckBox = true;
            limitGear.CanWrite = true;
            // This handler resolves only the BMS and TaskManager, because the packet comes from
            // this class rather than from the selected CommunicationLink.
            limitGear.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // BValue == true picks DischargeMOSEnable. Any other state, false or
                            // unset, picks DisenableChargeMOS, and the command is addressed to
                            // bms.SelectPack.
                            var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue == true ? ControlCategory.DischargeMOSEnable : ControlCategory.DisenableChargeMOS, bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            limitGear.CanRead = true;
            // Read sends nothing to the device and does not pause polling.
            limitGear.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The only effect of this read is to set DefaultStatus to true from a
                        // background task once the BMS reports a connection.
                        DefaultStatus = true;
                    });
                }

            });
            clampPack.Configs.Add(limitGear);

            settingPacks.Add(clampPack); 
            #endregion

            #region 间歇充设置
            // Pack 4 has one combo-box entry whose chosen value is written with the capacity
            // release percentage packet.
            SystemSettingPack intervalCharge = new SystemSettingPack(BmsInstance);
            intervalCharge.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            SystemConfig captity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            captity.IsComboBox = true;
            captity.SetItemSource(75, 1, 96);
            captity.CanWrite = true;
            captity.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The selected combo-box value travels inside the BMS object that the
                            // protocol method reads.
                            var pack = protocal.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            intervalCharge.Configs.Add(captity);
            settingPacks.Add(intervalCharge);
            #endregion

            #region 电量
            // Pack 5 differs from the others: its three capacity text boxes have no commands of
            // their own, and read and write are attached to the pack as a whole.
            SystemSettingPack power = new SystemSettingPack(BmsInstance);
            power.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            SystemConfig remainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remainingCapacity.IsTextBox = true;
            power.Configs.Add(remainingCapacity);

            SystemConfig fullCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullCapacity.IsTextBox = true;
            power.Configs.Add(fullCapacity);

            SystemConfig designCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapacity.IsTextBox = true;
            power.Configs.Add(designCapacity);

            // These flags expose pack-level Read and Write, which act on remaining, full and
            // design capacity together.
            power.HasRead = true;
            power.HasWrite = true;
            power.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();

                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // One packet built from the BMS covers all three capacity entries, so
                            // writing one value also sends the other two as they currently stand.
                            var pack = protocal.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            power.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Reads capacity for bms.SelectPack only, following the same pattern
                            // as the current-limit read.
                            var pack = protocal.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            settingPacks.Add(power);
            #endregion

            #region 周期
            // Pack 6, which is the SystemCfgs[6] that the write handler below checks.
            SystemSettingPack circle = new SystemSettingPack(BmsInstance);
            circle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            // The cycle count is the only write in this method that validates its value before any
            // packet is sent.
            SystemConfig circleTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            circleTime.SetItemSource(0, 1, UInt16.MaxValue);
            circleTime.IsTextBox = true;
            circleTime.CanWrite = true;
            circleTime.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Range check done on the calling thread before the connection check. For example,
                // 65534 passes, while 65535 fails the strict less-than and the command silently
                // does nothing.
                if (bms.SystemCfgs[6].Configs[0].SetValue < UInt16.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Reached only when the range check passes and the BMS is
                                // connected, so out-of-range counts never stop polling.
                                var pack = protocal.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }
            });
            circle.Configs.Add(circleTime);
            settingPacks.Add(circle);
            #endregion

            #region 产品信息
            // Pack 7 holds two free-text, write-only entries for product information.
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance);
            productInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            // Text entry whose write sends the BMS product-information packet.
            SystemConfig bms232Product = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            bms232Product.IsText = true;
            bms232Product.IsTextBox = true;
            bms232Product.CanWrite = true;
            bms232Product.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // BMS-level product information, as opposed to the PACK-level packet
                            // sent by the next entry.
                            var pack = protocal.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            productInfo.Configs.Add(bms232Product);

            // Shares the text-entry setup of the previous entry but sends the PACK
            // product-information packet instead.
            SystemConfig _232Product = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            _232Product.IsText = true;
            _232Product.IsTextBox = true;
            _232Product.CanWrite = true;
            _232Product.CanWrite = true;
            _232Product.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var protocal = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Both product-info writes build from the whole BMS object, so each
                            // reads its own entry's text from there.
                            var pack = protocal.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            productInfo.Configs.Add(_232Product);
            settingPacks.Add(productInfo);
            #endregion

            // Callers receive the packs in the index order that the SystemCfgs-based handlers
            // above assume.
            return settingPacks;
        }
    }
}
