/*
 * Builds the settings pages that the UI shows for this serial protocol: an ordered collection of
 * titled packs, each holding entries with display flags and read, write, calibrate or reset
 * commands. Every command follows the same path when clicked. It resolves the BMS, the task
 * manager and often the link for the selected protocol, and does nothing unless the BMS is
 * connected. On a worker task it stops polling, builds one frame, queues it with Transfer_Enqueue
 * and resumes polling. Some commands read or change entries through bms.SystemCfgs by position, so
 * those positions are tied to the order of the Add calls in this method.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Interface;
using LorlaTec.Common;
using System.Windows.Controls;
using System.Collections.Concurrent;
using LorlaTec.Service;
using Panuon.UI.Silver;
using LorlaTec.View;
using GalaSoft.MvvmLight.Command;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 232通讯协议
    /// </summary>
    public partial class TALREBEX_232_PND_V11 : RS232Protocal
    {
        /// <summary>
        /// Builds a new collection on each call. Pack positions follow the order of the
        /// configPack.Add calls: 0 voltage, 1 current, 2 battery number, 3 start-up current, 4
        /// intermittent charge, 5 capacity, 6 cycle count, 7 product info, 8 SOC thresholds. The
        /// commands below index bms.SystemCfgs[1], [6] and [8] by those same positions, so
        /// inserting or reordering packs changes which entry they touch.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Nothing is cached; each call returns new pack and entry objects with new command
            // instances.
            ObservableCollection<SystemSettingPack> configPack = new ObservableCollection<SystemSettingPack>();

            // Each pack gets BmsInstance and a title looked up from the string resources by key,
            // so the text follows the current language resources.
            SystemSettingPack voltagePack = new SystemSettingPack(BmsInstance);
            voltagePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            SystemConfig voltageBase = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            // Each action in this method is enabled as a pair: a flag (CanCalibration, CanWrite,
            // CanRead, CanReset, or HasRead/HasWrite on a pack) and the matching RelayCommand
            // assigned next to it.
            voltageBase.IsTextBox = true;
            voltageBase.CanCalibration = true;
            // The services are resolved inside the command, not when the page is built. The link
            // therefore belongs to whatever protocol is selected at click time.
            voltageBase.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                // The link is looked up by the selected protocol's name. The frame it builds comes
                // from that registration, not necessarily from this class.
                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                // When the BMS is not connected the click does nothing and shows no message.
                if (bms.IsConnect)
                {
                    // The exchange runs off the calling thread. The order is stop polling, build,
                    // enqueue, resume.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling reports failure the task returns before any frame is
                        // built. ContinuePolling is then not called from here either.
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // The frame is built from the bms object on the worker thread, so it uses
                        // whatever values the bms holds at that moment.
                        var cmd = link.CalibrationReferenceVoltage(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        // Polling resumes right after the frame is queued. This code does not wait
                        // for a reply, so any reply is handled elsewhere.
                        taskMgr.ContinuePolling(true);
                    });
                }
            }, false);
            // This is Configs[0] of the voltage pack. Entry positions inside a pack follow the Add
            // order, just as pack positions do.
            voltagePack.Configs.Add(voltageBase);


            //电芯电压
            SystemConfig VolCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            VolCalibration.IsTextBox = true;
            VolCalibration.CanCalibration = true;
            // Same stop, build, enqueue and resume sequence as the reference voltage entry, but
            // the frame comes from CalibrationTotalVoltage.
            VolCalibration.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        var cmd = link.CalibrationTotalVoltage(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);

                    });
                }
            }, false);
            voltagePack.Configs.Add(VolCalibration);


            // The voltage pack becomes position 0 in the returned collection.
            configPack.Add(voltagePack);

            //电流

            SystemSettingPack currentPack = new SystemSettingPack(BmsInstance);
            currentPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // The charge-current entry is Configs[0] of pack 1. Its Reset command below writes to
            // exactly that position.
            SystemConfig CurrentCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            CurrentCalibration.CanCalibration = true;
            CurrentCalibration.IsTextBox = true;
            CurrentCalibration.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        var cmd = link.CalibrationChargingCurrent(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);

                    });


                }
            }, false);

            // Reset reuses the charge-current calibration frame but forces the entered value to
            // zero first.
            CurrentCalibration.CanReset = true;
            CurrentCalibration.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }
                        // Zeroes SystemCfgs[1].Configs[0], the charge-current entry by position,
                        // before the frame is built. For example, an entered 12 is overwritten
                        // with 0, the frame is then built from 0, and the box no longer shows 12.
                        // The write happens on the worker thread, after polling has stopped.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var cmd = link.CalibrationChargingCurrent(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });
                }
            }, false);
            currentPack.Configs.Add(CurrentCalibration);

            // Zero-current calibration is Configs[1] of the current pack. It has calibration only,
            // with no reset.
            SystemConfig ZeroCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            ZeroCalibration.IsTextBox = true;
            ZeroCalibration.CanCalibration = true;
            ZeroCalibration.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // Unlike the other two current entries, this one builds its frame with
                        // CurrentZeroCalibration.
                        var cmd = link.CurrentZeroCalibration(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);

                    });
                }
            }, false);
            currentPack.Configs.Add(ZeroCalibration);


            // Discharge current is Configs[2] of the current pack. Its Reset below depends on that
            // position.
            SystemConfig DisCurrenCalibration = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            DisCurrenCalibration.CanCalibration = true;
            DisCurrenCalibration.IsTextBox = true;
            DisCurrenCalibration.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);

                    });


                }
            }, false);
            // Works like the charge-current reset, but for the discharge entry.
            DisCurrenCalibration.CanReset = true;
            DisCurrenCalibration.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }
                        // Zeroes SystemCfgs[1].Configs[2], the discharge entry, then builds the
                        // discharge calibration frame from it. Moving this entry within the pack
                        // would make the reset zero a different entry.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });
                }
            }, false);

            currentPack.Configs.Add(DisCurrenCalibration);

            // The current pack becomes position 1, the index both Reset commands rely on.
            configPack.Add(currentPack);


            SystemSettingPack BMSNumberPack = new SystemSettingPack(BmsInstance);
            BMSNumberPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");


            // The battery-number pack, at position 2, holds a single entry that can only be
            // written.
            SystemConfig BMSNumberW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            BMSNumberW.IsTextBox = true;
            BMSNumberW.CanWrite = true;
            BMSNumberW.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // The frame comes from SetNumberOfBattery(bms), so the number sent is
                        // whatever the bms holds when the task runs.
                        var cmd = link.SetNumberOfBattery(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);

                    });

                }
            }, false);
            BMSNumberPack.Configs.Add(BMSNumberW);
            configPack.Add(BMSNumberPack);

            // The start-up current pack sits at position 3 and mixes two kinds of entry: a text
            // box backed by the link and a check box backed by this class.
            SystemSettingPack startupCurrenPack = new SystemSettingPack(BmsInstance);
            startupCurrenPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            SystemConfig StartupCurrenW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            StartupCurrenW.SetItemSource(1, 1, 350);
            StartupCurrenW.CanWrite = true;
            StartupCurrenW.IsTextBox = true;
            StartupCurrenW.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // Writes pass the whole bms object to the link.
                        var cmd = link.SetCurrentLimitParameters(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);
            StartupCurrenW.CanRead  = true;
            StartupCurrenW.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // Reads pass bms.SelectPack instead of bms, so the request is built for
                        // the currently selected pack.
                        var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);


            // Built with a different constructor, with a string key and a title from GlobalMaster
            // rather than ResourceManager, and without BmsInstance. The Write command finds the
            // entry again through GlobalMaster.GetSystemConfig with this same key, so the two
            // strings must match.
            SystemConfig LimitGearW = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            LimitGearW.SetItemSource(5, 1, 100);
            LimitGearW.IsCheckBox = true;
            LimitGearW.CanWrite = true;
            // Resolves only the BMS and the task manager. The frame comes from this class's
            // ControlCommand, not from the selected link.
            LimitGearW.Write = new RelayCommand(() =>
            {

                var bms = BootStrapper.Resolve<BMS>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }
                        // The check box state picks the control category: BValue true sends
                        // ControlCategory.关闭 and false sends ControlCategory.开启. In both cases the
                        // frame targets bms.SelectPack.
                        var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.关闭 : ControlCategory.开启, bms.SelectPack);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });
                }
            }, false);
            LimitGearW.CanRead = true;
            // Read sends no frame and does not stop polling. When connected, it only sets
            // DefaultStatus to true on a worker task.
            LimitGearW.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                        
                    });
                }
            }, false);

            // StartupCurrenW is Configs[0] and LimitGearW is Configs[1] of pack 3.
            startupCurrenPack.Configs.Add(StartupCurrenW);
            startupCurrenPack.Configs.Add(LimitGearW);
            configPack.Add(startupCurrenPack);



            // The intermittent charge pack, at position 4, has one write-only entry.
            SystemSettingPack IntermitentChargePack = new SystemSettingPack(BmsInstance);
            IntermitentChargePack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");


            SystemConfig IntermitentChargeLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // This is the only entry here shown as a combo box. Its choices are set through
            // SetItemSource on the next line.
            IntermitentChargeLimit.IsComboBox = true;
            IntermitentChargeLimit.SetItemSource(75, 1, 96);
            IntermitentChargeLimit.CanWrite = true;
            IntermitentChargeLimit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // The frame comes from SetCapacityReleasePercentage(bms).
                        var cmd = link.SetCapacityReleasePercentage(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);
            IntermitentChargePack.Configs.Add(IntermitentChargeLimit);
            configPack.Add(IntermitentChargePack);

            // The capacity pack, at position 5, holds three text entries with no commands of their
            // own.
            SystemSettingPack BatteryCapacityPack = new SystemSettingPack(BmsInstance);
            BatteryCapacityPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");


            SystemConfig RemainingCapacityW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            RemainingCapacityW.IsTextBox = true;
            BatteryCapacityPack.Configs.Add(RemainingCapacityW);

            SystemConfig FullyCapacityW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            FullyCapacityW.IsTextBox = true;
            BatteryCapacityPack.Configs.Add(FullyCapacityW);

            SystemConfig DesignCapacityW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            DesignCapacityW.IsTextBox = true;
            BatteryCapacityPack.Configs.Add(DesignCapacityW);
            // Read and write are defined once for the whole pack through HasRead/HasWrite. One
            // frame covers all three capacity entries rather than one frame per entry.
            BatteryCapacityPack.HasRead = true;
            BatteryCapacityPack.HasWrite = true;
            BatteryCapacityPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // SetPACKCapacityInfo takes the whole bms, so the three capacity values go
                        // out together in one queued frame.
                        var cmd = link.SetPACKCapacityInfo(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);
            BatteryCapacityPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // As with the other reads, the request is built for bms.SelectPack rather
                        // than the whole bms.
                        var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);

            configPack.Add(BatteryCapacityPack);

            // The cycle-count pack sits at position 6. Its write command checks the value through
            // that index.
            SystemSettingPack CircleSettingPack = new SystemSettingPack(BmsInstance);
            CircleSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            SystemConfig CirculationTimesW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            CirculationTimesW.SetItemSource(0, 1, 65535);
            CirculationTimesW.IsTextBox = true;
            CirculationTimesW.CanWrite = true;
            CirculationTimesW.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();

                // Reads the entry back by position (pack 6, entry 0, which is this one) and only
                // accepts values from 0 to 65534. For example, 65534 passes, while 65535 fails the
                // strict < test and nothing is sent. A failed check gives no feedback and happens
                // before the connection test.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    // The services are resolved only after the range check passes.
                    var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                    var taskMgr = BootStrapper.Resolve<TaskManager>();

                    var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskMgr.StopPolling(true))
                            {
                                return;
                            }

                            // The frame comes from SetNumberOfCharges(bms).
                            var cmd = link.SetNumberOfCharges(bms);
                            taskMgr.Transfer_Enqueue(cmd);
                            taskMgr.ContinuePolling(true);

                        });

                    }
                }
            }, false);
            CircleSettingPack.Configs.Add(CirculationTimesW);
            configPack.Add(CircleSettingPack);

            // The product info pack, at position 7, holds two write-only text entries.
            SystemSettingPack InformationPack = new SystemSettingPack(BmsInstance);
            InformationPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");


            SystemConfig BMSProductInformationW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // These entries set IsText as well as IsTextBox, unlike the numeric entries elsewhere
            // in this method.
            BMSProductInformationW.IsText = true;
            BMSProductInformationW.IsTextBox = true;
            BMSProductInformationW.CanWrite = true;
            BMSProductInformationW.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // The BMS product information frame is built from the whole bms object.
                        var cmd = link.SetBMSProductInformation(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);

                    });


                }
            }, false);

            InformationPack.Configs.Add(BMSProductInformationW);

            SystemConfig PackProductInformationW = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            PackProductInformationW.IsText = true;
            PackProductInformationW.IsTextBox = true;
            PackProductInformationW.CanWrite = true;
            PackProductInformationW.CanWrite = true;
            PackProductInformationW.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }

                        // The pack product information entry uses SetPACKProductInformation;
                        // otherwise the sequence matches the BMS product information entry.
                        var cmd = link.SetPACKProductInformation(bms);
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);

                    });


                }
            }, false);

            InformationPack.Configs.Add(PackProductInformationW);
            configPack.Add(InformationPack);
            // The SOC threshold pack sits at position 8. Both of its write commands read their
            // values from bms.SystemCfgs[8].
            SystemSettingPack SOCThresholdPack = new SystemSettingPack(BmsInstance);
            SOCThresholdPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_SOCThreshold");


            SystemConfig LowSOCThresholdR = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LowSOCThreshold"), 0, BmsInstance);
            LowSOCThresholdR.IsTextBox = true;
            LowSOCThresholdR.CanRead = true;
            LowSOCThresholdR.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }
                        // The frame is built here with this class's GenCommand rather than through
                        // the link. Cmd carries the same code as the frame, and the frame is
                        // addressed to bms.Adr.
                        SendPack cmd = new SendPack();
                        byte CommandCode = 0x92;
                        // A read sends an empty payload: only the address and the command code go
                        // into the frame.
                        byte[] pData = GenCommand(new byte[0], bms.Adr, CommandCode);
                        cmd.Command = pData;
                        cmd.Cmd = CommandCode;
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);
            LowSOCThresholdR.CanWrite = true;
            LowSOCThresholdR.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }
                        SendPack cmd = new SendPack();
                        // The low threshold reads with code 0x92 and writes with 0x93. The high
                        // threshold below uses 0x94 and 0x95.
                        byte CommandCode = 0x93;
                        // The payload is one byte taken from SystemCfgs[8].Configs[0]. The (int)
                        // cast drops any fraction (20.9 becomes 20), and the byte cast keeps only
                        // the low 8 bits in an unchecked context: 300 becomes 44 and −1 becomes
                        // 255.
                        byte[] nByte = new byte[1] { (byte)(int)bms.SystemCfgs[8].Configs[0].SetValue };
                        byte[] pData = GenCommand(nByte, bms.Adr, CommandCode);
                        cmd.Command = pData;
                        cmd.Cmd = CommandCode;
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);
            SOCThresholdPack.Configs.Add(LowSOCThresholdR);


            // The high threshold is Configs[1] of the SOC pack. Its write takes its byte from that
            // position.
            SystemConfig HighSOCThresholdR = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighSOCThreshold"), 0, BmsInstance);
            HighSOCThresholdR.IsTextBox = true;
            HighSOCThresholdR.CanRead = true;
            HighSOCThresholdR.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }
                        SendPack cmd = new SendPack();
                        byte CommandCode = 0x94;
                        // Same empty-payload read as the low threshold, but with code 0x94.
                        byte[] pData = GenCommand(new byte[0], bms.Adr, CommandCode);
                        cmd.Command = pData;
                        cmd.Cmd = CommandCode;
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);
            HighSOCThresholdR.CanWrite = true;
            HighSOCThresholdR.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfgMgr = BootStrapper.Resolve<ConfigManager>();
                var taskMgr = BootStrapper.Resolve<TaskManager>();

                var link = BootStrapper.Resolve<CommunicationLink>(cfgMgr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskMgr.StopPolling(true))
                        {
                            return;
                        }
                        SendPack cmd = new SendPack();
                        byte CommandCode = 0x95;
                        // The same one-byte conversion applies. For example, a set value of 95 is
                        // sent as the single byte 95, while 256 would be sent as 0.
                        byte[] nByte = new byte[1] { (byte)(int)bms.SystemCfgs[8].Configs[1].SetValue };
                        byte[] pData = GenCommand(nByte, bms.Adr, CommandCode);
                        cmd.Command = pData;
                        cmd.Cmd = CommandCode;
                        taskMgr.Transfer_Enqueue(cmd);
                        taskMgr.ContinuePolling(true);
                    });


                }
            }, false);
            SOCThresholdPack.Configs.Add(HighSOCThresholdR);
            // The SOC pack is added last, at position 8.
            configPack.Add(SOCThresholdPack);
            // The returned collection holds nine packs.
            return configPack;

        }

    }
}
