/*
 * Builds the ordered list of settings pages for this RS-485 battery protocol: voltage and current
 * calibration, battery count, start-up current and limit gear, intermittent charge limit,
 * capacity, cycle count, product info, IP parameters, board send intervals, satellite count and
 * mileage. Each page is a SystemSettingPack holding SystemConfig rows, and each row or page
 * carries RelayCommands for read, write, calibrate or reset. Almost every command runs the same
 * sequence on a background task: resolve the BMS, task manager and protocol link, stop polling,
 * build a packet from the link, enqueue it, then resume polling. The order in which pages and rows
 * are added matters, because some commands reach rows by position through bms.SystemCfgs.
 */
using System.Collections.ObjectModel;
using System.Timers;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_RS485_BP_BLW_V01: RS485Protocal
    {
        /// <summary>
        /// Creates a fresh collection and fresh command objects on every call. Nothing is cached,
        /// so callers that keep the result hold their own copy of the pages. Pages are appended in
        /// a fixed order, so their index in the result is stable: 0 voltage, 1 current, 2 battery
        /// count, 3 start-up current, 4 intermittent charge, 5 capacity, 6 cycle count, 7 product
        /// info, 8 IP, 9 send interval, 10 satellites, 11 mileage.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // ObservableCollection lets a bound view see pages as they are added. Here the
            // collection is only filled before it is returned.
            var result = new ObservableCollection<SystemSettingPack>();
            #region Category 0:电压
            {
                // Each region sits in its own brace block, so local names such as s can be reused
                // by later pages without clashing.
                var setvoltage = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
                };
                // IsTextBox with CanCalibration gives an editable value with a calibrate action.
                // The zero is the row's starting value argument, and every row here starts from 0.
                var basevoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    CanCalibration = true,
                    Calibration = new RelayCommand(() =>
                    {
                        // The services are resolved when the command runs, not when the page is
                        // built. A change of protocol or BMS after the page list is made is still
                        // picked up on the next click.
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        // The link is looked up by the currently selected protocol name, so the
                        // packet format follows whatever protocol ConfigManager reports at click
                        // time.
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        // With no connection the command does nothing: no task is started and no
                        // feedback is given.
                        if (bms.IsConnect)
                        {
                            // StartNew moves the stop, send and resume sequence off the thread
                            // that invoked the command, so the command returns at once.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                // If polling cannot be stopped, the task exits before any packet
                                // is built or queued. ContinuePolling is then not called either,
                                // so the polling state is left as StopPolling left it.
                                if (!taskManager.StopPolling(true))
                                    return;
                                // The whole BMS object is passed to the link, which gives it
                                // access to the values entered on this page when it builds the
                                // calibration packet.
                                var spack = link.CalibrationReferenceVoltage(bms);
                                taskManager.Transfer_Enqueue(spack);
                                // Polling is resumed only after the packet is queued, so the
                                // calibration frame is queued while polling is paused.
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })

                };
                setvoltage.Configs.Add(basevoltage);
                // Same flow as the base voltage row; only the link method differs, here building
                // the total-voltage calibration packet.
                var totalvoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    CanCalibration = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // The Calibration handlers in this file differ only in the link
                                // method called at this point; the surrounding stop, enqueue and
                                // resume steps are identical.
                                var spack = link.CalibrationTotalVoltage(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })

                };
                setvoltage.Configs.Add(totalvoltage);
                // The voltage page is added first and becomes index 0 of the result.
                result.Add(setvoltage);
            }
            #endregion
            #region Category 1:电流
            {
                // The current page is added second, so it is bms.SystemCfgs[1] in the index
                // lookups used by the reset commands below, assuming the BMS holds this list.
                var setcurrent = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
                };
                // The charge current row is added first to its page, making it Configs[0] of page
                // 1. The reset handler below depends on that position.
                var chgCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
                {
                    CanCalibration = true,
                    IsTextBox = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // Calibration sends whatever value is currently set on the row
                                // through CalibrationChargingCurrent.
                                var spack = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                    CanReset = true,
                    Reset = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // Reset is a calibration with the value forced to 0: it zeroes row
                                // [1][0], the charge current entry, and then sends the same
                                // CalibrationChargingCurrent packet. The write happens only after
                                // StopPolling succeeds, so a failed stop leaves the entered value
                                // unchanged. Adding a page before the current page, or a row
                                // before charge current, would make this index hit a different
                                // entry.
                                bms.SystemCfgs[1].Configs[0].SetValue = 0d;
                                var spack = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                };
                setcurrent.Configs.Add(chgCurrent);
                // The zero-current row sits between charge and discharge current, so it takes
                // position 1 and pushes discharge current to position 2. It offers calibration
                // only, with no reset.
                var zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    CanCalibration = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // CurrentZeroCalibration builds its packet from the BMS object
                                // like the other calibrations; nothing is zeroed here beforehand.
                                var spack = link.CurrentZeroCalibration(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                };
                setcurrent.Configs.Add(zeroCurrent);
                // The discharge current row is Configs[2] of page 1, because charge current and
                // zero current were added before it.
                var dischgCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
                {
                    CanCalibration = true,
                    IsTextBox = true,
                    Calibration = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // The discharge calibration packet is built the same way as the
                                // charge one, using CalibrationDisChargingCurrent.
                                var spack = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                    CanReset = true,
                    Reset = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // Index [1][2] targets the discharge current row: page 1 is the
                                // current page and the row is third after charge and zero current.
                                // For example, moving zeroCurrent after dischgCurrent would make
                                // this line zero the zero-current row instead.
                                bms.SystemCfgs[1].Configs[2].SetValue = 0d;
                                var spack = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                };
                // The current page is complete with three rows and is appended as index 1.
                setcurrent.Configs.Add(dischgCurrent);
                result.Add(setcurrent);
            }
            #endregion
            #region Category:BMS&Battery

            {
                // The battery count page becomes index 2 of the result. The cycle count lookup
                // further down, SystemCfgs[6], counts this page.
                var numSetting = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),

                };
                // This row is write-only: it has CanWrite but no read command, so the device value
                // is not fetched from this page.
                var btyNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // SetNumberOfBattery takes the BMS object and builds the packet
                                // from it; the handler adds no range check of its own.
                                var spack = link.SetNumberOfBattery(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                };
                numSetting.Configs.Add(btyNum);

                result.Add(numSetting);

            }


            #endregion
            #region Category 2:充电故障保护
            {

                // The start-up current page holds two rows, the start-up current value and the
                // limit gear checkbox, and becomes index 3.
                var startUpCurrentSetting = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
                };
                // Unlike the calibration rows, this one pairs a write with a read, so the device
                // value can be fetched and sent back.
                var startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
                {
                    CanWrite = true,
                    IsTextBox = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // The write sends the current-limit parameters as a whole through
                                // SetCurrentLimitParameters, built from the BMS object.
                                var spack = link.SetCurrentLimitParameters(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                    CanRead = true,
                    Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // Read commands pass only the device address, bms.Adr, since the
                                // request carries no entered values.
                                var spack = link.ReadCurrentLimitParameters(bms.Adr);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                };
                // SetItemSource is given 1, 1, 350 for this row; the handlers here do not check
                // the entered value against those numbers.
                startUpCurrent.SetItemSource(1, 1, 350);
                startUpCurrentSetting.Configs.Add(startUpCurrent);
                // This row uses a different SystemConfig constructor, taking the key "0x99_0809"
                // and a title from GlobalMaster. The write handler fetches the row back through
                // that same key, so the key string must match in both places.
                var limitFunc = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
                {
                    IsCheckBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // The checkbox state is read back from GlobalMaster by key rather
                                // than from the local limitFunc object. A checked box sends
                                // ControlCategory.Protect and an unchecked box sends UnProtect,
                                // addressed with bms.Adr. ControlCommand is called on this
                                // protocol instance instead of through the resolved link.
                                var spack = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Protect : ControlCategory.UnProtect), bms.Adr);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                    CanRead = true,
                    Read = new RelayCommand(() =>
                    {
                        // Read here does not contact the device. It needs only the BMS for the
                        // connection check and resolves no task manager or link.
                        var bms = BootStrapper.Resolve<BMS>();
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                // Sets DefaultStatus on this protocol instance from a background
                                // task. Polling is not stopped and no packet is queued.
                                this.DefaultStatus = true;
                            });
                        }
                    }),
                };
                // The same 5, 1, 100 item source arguments are used for the IP page checkbox
                // below.
                limitFunc.SetItemSource(5, 1, 100);
                startUpCurrentSetting.Configs.Add(limitFunc);
                result.Add(startUpCurrentSetting);

                // The intermittent charge page becomes index 4 and holds a single combo-box row.
                var intermittent = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),

                };
                // IsComboBox makes this a pick-from-list row instead of a free text box; its
                // choices come from the SetItemSource call below.
                var intermittentLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
                {
                    IsComboBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // The chosen value is sent with SetCapacityReleasePercentage,
                                // built from the BMS object.
                                var spack = link.SetCapacityReleasePercentage(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                };
                // With arguments 75, 1, 96 this row's item source differs from the other rows.
                // There is no read command, so the list starts from the row's initial value rather
                // than the device value.
                intermittentLimit.SetItemSource(75, 1, 96);
                intermittent.Configs.Add(intermittentLimit);

                result.Add(intermittent);

            }
            #endregion
            #region Category 3:Cpt & FCC
            {
                // The capacity page becomes index 5. Its three rows have no commands of their own;
                // reading and writing are done once for the whole page.
                var cap = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
                };
                // Remaining, full-charge and design capacity rows are added in that order, and the
                // page-level packet is built from the BMS object rather than from these locals.
                var remianingCpt = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
                {
                    IsTextBox = true,
                };
                cap.Configs.Add(remianingCpt);
                var fccCpt = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
                {
                    IsTextBox = true,
                };
                cap.Configs.Add(fccCpt);
                var designCpt = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
                {
                    IsTextBox = true,
                };
                cap.Configs.Add(designCpt);
                // HasRead and HasWrite switch the page to page-level read and write commands, used
                // instead of per-row CanRead and CanWrite.
                cap.HasRead = true;
                cap.HasWrite = true;
                // One write sends all three capacity values together through SetPACKCapacityInfo,
                // so none of them can be written alone from this page.
                cap.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The link gets the whole BMS object and builds one capacity packet
                            // from it.
                            var spack = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(spack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                // One read fetches the capacity information for the whole page from the address in
                // bms.Adr.
                cap.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // GetPACKCapacityInfo needs only the device address because the
                            // request carries no values.
                            var spack = link.GetPACKCapacityInfo(bms.Adr);
                            taskManager.Transfer_Enqueue(spack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                // Appended as index 5, which puts the cycle count page next at index 6.
                result.Add(cap);
            }

            #endregion
            #region Category 4:Cycle Count Of Charge
            {
                // The cycle count page becomes index 6, which is the page the write guard below
                // reads through SystemCfgs[6].
                var circle = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
                };
                var circleCount = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        // The range check is made before the connection check and on the calling
                        // thread, so an out-of-range value never starts a task or stops polling.
                        var bms = BootStrapper.Resolve<BMS>();
                        // Only values from 0 to 65534 are sent; 65535 itself fails the strict
                        // less-than test. For example, a value of 65535 or -1 is dropped silently
                        // with no packet sent and no message shown. The check reads
                        // SystemCfgs[6].Configs[0], the circleCount row, so moving this page or
                        // adding a row before it changes what is checked.
                        if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                        {
                            var cm = BootStrapper.Resolve<ConfigManager>();
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                            if (bms.IsConnect)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    // StopPolling is checked only after the value has passed the
                                    // range test.
                                    if (!taskManager.StopPolling(true))
                                        return;
                                    var spack = link.SetNumberOfCharges(bms);
                                    taskManager.Transfer_Enqueue(spack);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        }
                    })
                };
                // SetItemSource gets 0, 1, 65535 for this row, while the write guard above applies
                // its own bounds.
                circleCount.SetItemSource(0, 1, 65535);
                circle.Configs.Add(circleCount);

                result.Add(circle);
            }
            #endregion

            #region Category 5 Product Info
            {
                // The product info page becomes index 7 and has one write command per row, for BMS
                // and for pack information.
                var prodInfo = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
                };
                // IsText together with IsTextBox marks this row as text input rather than a
                // number. The row has no read command.
                var bmsProdInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // SetBMSProductInformation builds the BMS product information
                                // packet from the BMS object.
                                var spack = link.SetBMSProductInformation(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })

                };
                prodInfo.Configs.Add(bmsProdInfo);
                // The pack row repeats the BMS row's setup and differs only in the link call,
                // SetPACKProductInformation.
                var packProdInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // Only the pack product information is sent here; the BMS row
                                // above is written by its own command.
                                var spack = link.SetPACKProductInformation(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })

                };
                prodInfo.Configs.Add(packProdInfo);
                result.Add(prodInfo);

            }

            #endregion

            #region Category 6 IPCfg
            {
                // The IP page becomes index 8 and uses page-level read and write like the capacity
                // page.
                var ipCfg = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("IPPara"),
                };
                // The checkbox row is added first, before the address and port text rows, which
                // fixes the row order of this page.
                var protocolCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CommOrUpdate")
                , 0, BmsInstance)
                {
                    IsCheckBox = true,
                };
                // The same 5, 1, 100 item source arguments as the limit gear checkbox.
                protocolCfg.SetItemSource(5, 1, 100);
                var ipAddr = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IPAddr"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    IsText = true
                };
                var dstPort = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Port"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    IsText = true
                };
                ipCfg.Configs.Add(protocolCfg);
                ipCfg.Configs.Add(ipAddr);
                ipCfg.Configs.Add(dstPort);
                // The three rows share one read and one write, so address, port and checkbox are
                // sent and fetched together.
                ipCfg.HasRead = true;
                ipCfg.HasWrite = true;
                ipCfg.Write = new RelayCommand(() =>
                 {
                     var bms = BootStrapper.Resolve<BMS>();
                     var cm = BootStrapper.Resolve<ConfigManager>();
                     var taskManager = BootStrapper.Resolve<TaskManager>();
                     var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                     if (bms.IsConnect)
                     {
                         System.Threading.Tasks.Task.Factory.StartNew(() =>
                         {
                             if (!taskManager.StopPolling(true))
                                 return;
                             // SetIPParameter builds one packet from the BMS object for all three
                             // rows.
                             var spack = link.SetIPParameter(bms);
                             taskManager.Transfer_Enqueue(spack);
                             taskManager.ContinuePolling(true);
                         });
                     }
                 });
                ipCfg.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The read is addressed with bms.Adr only; no entered values are sent.
                            var spack = link.GetIPParameter(bms.Adr);
                            taskManager.Transfer_Enqueue(spack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                result.Add(ipCfg);
            }
            #endregion
            #region Category 7 SendInterval
            {
                // The send interval page becomes index 9 and holds three text boxes with shared
                // page-level commands.
                var interval = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SendIntervalOfBoard"),
                };
                // Literal strings "Sport_HZ", "Static_HZ" and "Idle_HZ" are passed where the other
                // rows pass a looked-up resource string.
                var sportHz = new SystemConfig("Sport_HZ", 0, BmsInstance)
                {
                    IsTextBox = true
                };
                var staticHz = new SystemConfig("Static_HZ", 0, BmsInstance)
                {
                    IsTextBox = true
                };
                var idleHz = new SystemConfig("Idle_HZ", 0, BmsInstance)
                {
                    IsTextBox = true
                };
                interval.Configs.Add(sportHz);
                interval.Configs.Add(staticHz);
                interval.Configs.Add(idleHz);
                // Page-level flags again: one write and one read cover the three interval rows in
                // the order they were added.
                interval.HasRead = true;
                interval.HasWrite = true;
                interval.Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // SetSendIntervalOfBoard builds a single packet for all three
                            // intervals from the BMS object.
                            var spack = link.SetSendIntervalOfBoard(bms);
                            taskManager.Transfer_Enqueue(spack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                interval.Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cm = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The read fetches all three intervals in one request to bms.Adr.
                            var spack = link.GetSendIntervalOfBoard(bms.Adr);
                            taskManager.Transfer_Enqueue(spack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                result.Add(interval);
            }
            #endregion
                
            #region Category 8 Satellite
            {
                // The satellite page becomes index 10. The same resource key gives both the page
                // title and its only row's label.
                var sate = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"),
                };
                // The row has a read command only; there is no write, so the value is never sent
                // to the device from here.
                var s = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    CanRead = true,
                    Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // GetSatelliteNumOfBoard is addressed with bms.Adr and follows the
                                // same stop, enqueue and resume steps as the other reads.
                                var spack = link.GetSatelliteNumOfBoard(bms.Adr);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                } ;
                sate.Configs.Add(s);
                result.Add(sate);
            }
            #endregion

            #region Category 9 Mileage
            {
                // The mileage page becomes index 11, the last entry, and reuses the local name s,
                // which the brace block allows.
                var m = new SystemSettingPack(BmsInstance)
                {
                    Title = ResourceManager.Current.GetStringResourceByKey("Mileage"),
                };
                // Unlike the satellite row, mileage supports both read and write on the row
                // itself, with no page-level commands.
                var s = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mileage"), 0, BmsInstance)
                {
                    IsTextBox = true,
                    CanRead = true,
                    Read = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // The read takes only the address and the write below takes the
                                // whole BMS object, as with the other read and write pairs.
                                var spack = link.GetMileage(bms.Adr);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }),
                    CanWrite = true,
                    Write = new RelayCommand(() =>
                    {
                        var bms = BootStrapper.Resolve<BMS>();
                        var cm = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cm.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                    return;
                                // SetMileage builds the write packet from the BMS object; no range
                                // check is made in this handler.
                                var spack = link.SetMileage(bms);
                                taskManager.Transfer_Enqueue(spack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    })
                };
                m.Configs.Add(s);
                result.Add(m);
            }
            #endregion


            // Returns the twelve pages in the order they were added. Any code that indexes
            // bms.SystemCfgs relies on that order.
            return result;
        }
    }
}
