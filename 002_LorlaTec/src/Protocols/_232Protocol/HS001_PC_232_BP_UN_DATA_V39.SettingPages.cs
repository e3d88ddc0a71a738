/*
 * Builds the two setting pages for this serial protocol. The parameter page reuses the base list
 * and passes it through WithChargeCurrentProtect2. The system page is a list of thirteen
 * SystemSettingPack groups whose buttons are RelayCommands. Nearly every command follows one path:
 * it resolves the BMS, TaskManager and the CommunicationLink of the selected protocol when
 * pressed, does nothing if the BMS is offline, and otherwise stops polling, builds a SendPack,
 * enqueues it and resumes polling on a background task. The commands reach typed values through
 * bms.SystemCfgs[n].Configs[m], and those indexes line up with the order in which packs and
 * entries are added here.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Panuon.UI.Silver;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V39 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base class builds the full parameter list first, and that collection goes
            // straight into WithChargeCurrentProtect2. Whatever that helper returns is the result,
            // so this override does nothing else.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// Returns a new collection on each call, with thirteen packs in a fixed order: voltage,
        /// current, BMS_NUM, start-up current, intermittent charge, capacity, cycle count and
        /// product info, then five hidden module groups. Position is part of the contract. For
        /// example, the cycle-count pack is seventh, and its Write reads bms.SystemCfgs[6].
        /// Inserting or reordering a pack shifts every hard-coded index that follows it.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> sysConfigPacks = new ObservableCollection<SystemSettingPack>();
            {
                // Voltage group, pack index 0. Its two entries have no Read or Write. Each exposes
                // only a Calibration command that sends a frame and carries no value check of its
                // own.
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
                //单体工作电压校准
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance);
                    stu.IsTextBox = true;
                    stu.CanCalibration = true;
                    stu.Calibration = new RelayCommand(() =>
                    {
                        // Services are resolved when the button is pressed, not when the page is
                        // built. The link used is therefore whichever protocol is selected at that
                        // moment.
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        // The frame comes from the CommunicationLink registered under
                        // SelectedProtocolName rather than from this instance, so
                        // CalibrationReferenceVoltage is that link's method.
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);

                        // If the BMS is not connected, the press has no effect and shows no
                        // message.
                        if (bms.IsConnect == true)
                        {
                            // The stop, build, enqueue and resume sequence runs on a thread-pool
                            // task, away from the UI thread that invoked the command.
                            Task.Factory.StartNew(() =>
                            {
                                // If polling cannot be stopped, the command is dropped. No frame
                                // is queued, and ContinuePolling is not called by this path.
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                //开始组帧
                                SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                                //数据入队
                                taskManager.Transfer_Enqueue(sendPack);
                                // Polling restarts as soon as the frame is queued. This code does
                                // not wait for the device's reply before resuming.
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                //电池组电压校准
                {
                    // Same sequence as the reference-voltage entry above. Only the frame builder
                    // differs: CalibrationTotalVoltage.
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance);
                    stu.IsTextBox = true;
                    stu.CanCalibration = true;
                    stu.Calibration = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager__ = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager__.SelectedProtocolName);

                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                //开始组帧
                                SendPack sendPack = link.CalibrationTotalVoltage(bms);
                                //数据入队
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                // Current group, pack index 1. Its entries sit at Configs[0] for charge, [1] for
                // zero-point and [2] for discharge. The two Reset commands below write to those
                // positions directly.
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
                //充电电流校准
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance);
                    stu.CanCalibration = true;
                    stu.IsTextBox = true;
                    stu.Calibration = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // The charge calibration sends whatever value the model holds for
                                // this entry, built by the link from the whole bms object.
                                SendPack sendPack = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    // Reset reuses the calibration frame. It forces the entry's SetValue to 0 and
                    // then calls CalibrationChargingCurrent, so a reset is a calibration sent with
                    // zero.
                    stu.CanReset = true;
                    stu.Reset = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager configManager__ = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager__.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // [1][0] is the charge-current entry added above. The zero is
                                // written into the shared model on the background task before the
                                // frame is built, which replaces any value the user typed.
                                bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                SendPack sendPack = link.CalibrationChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                //零点电流校准
                {
                    // The zero-point entry has only a Calibration command, with no Reset. Its
                    // frame comes from CurrentZeroCalibration.
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance);
                    stu.IsTextBox = true;
                    stu.CanCalibration = true;
                    stu.Calibration = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                //开始组帧
                                SendPack sendPack = link.CurrentZeroCalibration(bms);
                                //数据入队
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                //放电电流校准
                {
                    // The discharge entry mirrors the charge entry: it has a Calibration command
                    // plus a Reset that sends the same frame with the value forced to zero.
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance);
                    stu.CanCalibration = true;
                    stu.IsTextBox = true;
                    stu.Calibration = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    stu.CanReset = true;
                    stu.Reset = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // Configs[2] is the discharge entry, the third added to this
                                // group. The zero-point entry at [1] sits between it and the
                                // charge entry, so adding an entry before it would redirect this
                                // reset.
                                bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                // BMS_NUM group, pack index 2. It has one write-only text entry, sent through
                // SetNumberOfBattery(bms).
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance);
                    stu.IsTextBox = true;
                    stu.CanWrite = true;
                    stu.Write = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                SendPack sendPack = link.SetNumberOfBattery(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                // Start-up current group, pack index 3. It mixes a link-driven entry with a
                // key-driven checkbox entry whose commands work differently.
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
                    //范围限制
                    stu.SetItemSource(1, 1, 350);
                    stu.CanWrite = true;
                    stu.IsTextBox = true;
                    stu.Write = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // Writes pass the whole bms to the link builder, while the Read
                                // below passes only bms.SelectPack. That split between writes and
                                // reads repeats across this page.
                                SendPack sendPack = link.SetCurrentLimitParameters(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    stu.CanRead = true;
                    stu.Read = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // Reading asks the link for a frame aimed at the selected pack.
                                // Any value that comes back is handled outside this file.
                                SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    // This entry is built from a string key and a GlobalMaster resource instead of
                    // BmsInstance. The key "0x99_0809" is also how the Write command finds the
                    // entry again.
                    SystemConfig stu = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
                    stu.SetItemSource(5, 1, 100);
                    stu.IsCheckBox = true;
                    stu.CanWrite = true;
                    stu.Write = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                // The checkbox state picks the frame: a true BValue sends
                                // HS000_PC_485V01_Gear_Open, and false sends Gear_Close.
                                // ControlCommand here is this protocol's own method, not the
                                // link's, and no ConfigManager is resolved for it.
                                SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.HS000_PC_485V01_Gear_Open : ControlCategory.HS000_PC_485V01_Gear_Close, bms.SelectPack);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    stu.CanRead = true;
                    //档位开关无法读取，实现防误触
                    stu.Read = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // Read sends no frame and never stops polling. It only sets
                                // DefaultStatus to true on a background task when connected.
                                DefaultStatus = true;
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                // Intermittent-charge group, pack index 4. It holds a single combo box entry.
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BmsInstance);
                    stu.IsComboBox = true;   //间歇充电上限设置改为可选框样式
                    // SetItemSource receives 75, 1 and 96 for this combo box. The chosen value is
                    // sent through SetCapacityReleasePercentage.
                    stu.SetItemSource(75, 1, 96);
                    stu.CanWrite = true;
                    stu.Write = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPacks.Add(sysConfigPack);
            }
            //容量信息数据
            {
                // Capacity group, pack index 5. The three entries have no commands of their own.
                // Reading and writing are done by the pack-level buttons, which cover remaining,
                // full and design capacity together.
                SystemSettingPack __CurrentSysConfigPack = new SystemSettingPack(this.BmsInstance);
                __CurrentSysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
                //剩余容量
                {
                    SystemConfig stu__ = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance);
                    stu__.IsTextBox = true;
                    __CurrentSysConfigPack.Configs.Add(stu__);
                }
                //满充容量
                {
                    SystemConfig stu__ = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance);
                    stu__.IsTextBox = true;
                    __CurrentSysConfigPack.Configs.Add(stu__);
                }
                //设计容量    
                {
                    SystemConfig stu__ = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance);
                    stu__.IsTextBox = true;
                    __CurrentSysConfigPack.Configs.Add(stu__);
                }
                // Setting HasRead and HasWrite on the pack enables the group buttons. One Write
                // sends all three values through SetPACKCapacityInfo(bms).
                __CurrentSysConfigPack.HasRead = true;
                __CurrentSysConfigPack.HasWrite = true;
                __CurrentSysConfigPack.Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //开始组帧
                            SendPack sendPack = link.SetPACKCapacityInfo(bms);
                            //数据入队
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                // The group Read requests capacity info for bms.SelectPack only, in line with the
                // other reads.
                __CurrentSysConfigPack.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);

                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //开始组帧
                            SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                            //数据入队
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                sysConfigPacks.Add(__CurrentSysConfigPack);
            }
            {
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                // Cycle-count group, pack index 6. It has one write-only entry, with SetItemSource
                // called with 0, 1 and 65535.
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
                    //范围限制
                    stu.SetItemSource(0, 1, 65535);
                    stu.IsTextBox = true;
                    stu.CanWrite = true;
                    stu.Write = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        // This check runs before IsConnect and before any task is started. A value
                        // of 65534 passes, but 65535 fails the strict less-than test and a
                        // negative value fails the lower test. In both failing cases the press
                        // does nothing and shows no message.
                        if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                        {
                            ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                            CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                            if (bms.IsConnect == true)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    if (!taskManager.StopPolling(true))
                                    {
                                        return;
                                    }
                                    //开始组帧
                                    SendPack sendPack = link.SetNumberOfCharges(bms);
                                    //数据入队
                                    taskManager.Transfer_Enqueue(sendPack);
                                    taskManager.ContinuePolling(true);
                                });
                            }
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                // Product-info group, pack index 7. It has two write-only text entries, each sent
                // by its own link method from the whole bms object.
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    stu.CanWrite = true;
                    stu.Write = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                //开始组帧
                                SendPack sendPack = link.SetBMSProductInformation(bms);
                                //数据入队
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    // The second product-info entry follows the same path as the first, but builds
                    // its frame with SetPACKProductInformation.
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    stu.CanWrite = true;
                    stu.CanWrite = true;
                    stu.Write = new RelayCommand(() =>
                    {
                        BMS bms = BootStrapper.Resolve<BMS>();
                        ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                        if (bms.IsConnect == true)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling(true))
                                {
                                    return;
                                }
                                //开始组帧
                                SendPack sendPack = link.SetPACKProductInformation(bms);
                                //数据入队
                                taskManager.Transfer_Enqueue(sendPack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }, false);
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                // First hidden group, pack index 8. It holds seven text entries in this order:
                // status, MAC, firmware, license, rssi, ssid, password. The SQLite write below
                // reads Configs[1] through [6] by these positions.
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.IsHide = true;
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    // The last four titles are literal strings rather than resource keys, so they
                    // appear the same in every language.
                    SystemConfig stu = new SystemConfig("license", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig("rssi", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig("ssid", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig("password", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPack.HasRead = true;
                sysConfigPack.HasWrite = true;
                // Read requests these fields from the selected pack with GetSpecialPara, using the
                // usual stop, enqueue and resume sequence.
                sysConfigPack.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);

                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            //开始组帧
                            SendPack sendPack = link.GetSpecialPara(bms.SelectPack);
                            //数据入队
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                // Write never talks to the device. It runs directly on the invoking thread, with
                // no IsConnect check and no background task, and saves the current field values as
                // one row in a local SQLite table.
                sysConfigPack.Write = new RelayCommand(() =>
                {
                    {
                        StringBuilder sb = new StringBuilder();
                        // CREATE TABLE IF NOT EXISTS runs on every press, so the first save also
                        // creates the table. A later change to this column list would not alter a
                        // table that already exists.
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

                        sb.Clear();
                        // The column order must match the six value lines below, which read
                        // Configs[1] to [6]. The status entry at Configs[0] is not stored.
                        sb.AppendLine($"INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                        // The timestamp is local time, formatted to the second in year-month-day
                        // hours:minutes:seconds form.
                        sb.AppendLine($"'{System.DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                        // A null field becomes an empty string, and each single quote is doubled
                        // so the value stays inside its SQL literal. For example, a'b is written
                        // as 'a''b'.
                        sb.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                        sb.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                        sb.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                        sb.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                        sb.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                        sb.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue ?? string.Empty).Replace("'", "''")}'");
                        sb.AppendLine($");");
                        // A positive return from ExecuteNonQuery shows the success notice. Any
                        // other result shows the Fault notice under the same WriteParameter title.
                        if (SQLiteHelper.ExecuteNonQuery(sb.ToString()) > 0)
                        {
                            Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                        }
                        else
                        {
                            Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                        }
                    }
                }, false);
                // The pack's Connect button is relabelled "Reset". It sends the link's
                // B35_Wifi_Disable control frame to the selected pack.
                sysConfigPack.HasConnect = true;
                sysConfigPack.ConnectTitle = "Reset";
                sysConfigPack.Connect = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);

                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            SendPack sendPack = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                            //数据入队
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.IsHide = true;
                // Second hidden group, pack index 9. Its single text entry is read with
                // GetCloudKey and written with SetCloudKey.
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPack.HasRead = true;
                sysConfigPack.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);

                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            //开始组帧
                            SendPack sendPack = link.GetCloudKey(bms.SelectPack);
                            //数据入队
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                sysConfigPack.HasWrite = true;
                sysConfigPack.Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);

                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The length check comes before StopPolling, so a rejected value never
                            // pauses polling. Thirteen characters pass, and fourteen or more show
                            // LengthErr.
                            if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                            {
                                // This code runs on a background task, so the notice is marshalled
                                // to the UI thread through DispatcherHelper.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error));
                                return;
                            }
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            //开始组帧
                            SendPack sendPack = link.SetCloudKey(bms);
                            //数据入队
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.IsHide = true;
                // Third hidden group, pack index 10. Its Read sends the typed name instead of
                // fetching one, using a frame assembled in this file.
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig("rssi", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPack.HasRead = true;
                sysConfigPack.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // An empty name stops the command before polling is touched and shows
                            // a PleaseInput notice naming the field.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error));
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;

                            // Unlike the other commands, this frame is assembled here from
                            // GenB35CMD and GenCommand, and the link is not used.
                            SendPack sendPack = new SendPack();
                            byte cmd = (byte)103;
                            string str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is a one-byte length followed by the characters. For
                            // example, "abc" gives four bytes: 3, 'a', 'b', 'c'. The length is
                            // stored in one byte, so it holds lengths up to 255.
                            byte[] original = new byte[str.Length + 1];
                            original[0] = (byte)str.Length;
                            // ASCII encoding writes one byte per char and replaces non-ASCII
                            // characters, so newChar always fits exactly after the length byte.
                            byte[] newChar = System.Text.Encoding.ASCII.GetBytes(str);
                            Array.Copy(newChar, 0, original, 1, newChar.Length);
                            // GenB35CMD receives the payload and the code 0x0F04. GenCommand then
                            // wraps the result with bms.Adr and cmd, and the same cmd is kept in
                            // sendPack.Cmd.
                            byte[] ks1 = GenB35CMD(original, 0x0F04);
                            byte[] Command = GenCommand(ks1, bms.Adr, cmd);
                            sendPack.Command = Command;
                            sendPack.Cmd = cmd;

                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling stays stopped for three seconds after the frame is queued,
                            // blocking this task, before it resumes.
                            Thread.Sleep(3000);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.IsHide = true;
                // Fourth hidden group, pack index 11. It is identical to the previous group except
                // that it reads SystemCfgs[11] and uses the code 0x0F05.
                sysConfigPack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
                {
                    SystemConfig stu = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig("rssi", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPack.HasRead = true;
                sysConfigPack.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);
                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error));
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;

                            SendPack sendPack = new SendPack();
                            byte cmd = (byte)103;
                            string str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            byte[] original = new byte[str.Length + 1];
                            original[0] = (byte)str.Length;
                            byte[] newChar = System.Text.Encoding.ASCII.GetBytes(str);
                            Array.Copy(newChar, 0, original, 1, newChar.Length);
                            // Only the code differs from the previous group's frame. Payload
                            // layout, cmd value and the three-second pause are the same.
                            byte[] ks1 = GenB35CMD(original, 0x0F05);
                            byte[] Command = GenCommand(ks1, bms.Adr, cmd);
                            sendPack.Command = Command;
                            sendPack.Cmd = cmd;

                            taskManager.Transfer_Enqueue(sendPack);
                            Thread.Sleep(3000);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                sysConfigPacks.Add(sysConfigPack);
            }
            {
                SystemSettingPack sysConfigPack = new SystemSettingPack(this.BmsInstance);
                sysConfigPack.IsHide = true;
                // Fifth hidden group, pack index 12. Its title is a literal string, and it has
                // only a Connect button, which sends ssid and password together.
                sysConfigPack.Title = "Connect Network";
                {
                    SystemConfig stu = new SystemConfig("ssid", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                {
                    SystemConfig stu = new SystemConfig("password", 0, this.BmsInstance);
                    stu.IsText = true;
                    stu.IsTextBox = true;
                    sysConfigPack.Configs.Add(stu);
                }
                sysConfigPack.HasConnect = true;
                sysConfigPack.Connect = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager __configManager = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(__configManager.SelectedProtocolName);

                    if (bms.IsConnect == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Both fields are required, and ssid is checked first. Either missing
                            // value shows its own notice and leaves polling running.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error));
                                return;
                            }
                            if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error));
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;

                            SendPack sendPack = new SendPack();
                            byte cmd = (byte)103;
                            string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            string ssidPassword = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // The buffer holds two length-prefixed strings back to back. For ssid
                            // "ab" and password "xyz", the size is 2+3+2=7 bytes: 2, 'a', 'b', 3,
                            // 'x', 'y', 'z'.
                            byte[] original = new byte[ssid.Length + ssidPassword.Length + 2];
                            original[0] = (byte)ssid.Length;
                            byte[] newChar_W = System.Text.Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(newChar_W, 0, original, 1, newChar_W.Length);
                            // The password length byte goes right after the ssid bytes at index
                            // ssid.Length+1, which is index 3 in the example above. The password
                            // characters start at ssid.Length+2, which is index 4.
                            original[ssid.Length + 1] = (byte)ssidPassword.Length;
                            byte[] newChar_SP = System.Text.Encoding.ASCII.GetBytes(ssidPassword);
                            Array.Copy(newChar_SP, 0, original, (ssid.Length + 2), newChar_SP.Length);
                            // The combined payload is framed with the code 0x0F03. It is then
                            // wrapped and queued the same way as the single-string groups above.
                            byte[] ks1 = GenB35CMD(original, 0x0F03);
                            byte[] Command = GenCommand(ks1, bms.Adr, cmd);
                            sendPack.Command = Command;
                            sendPack.Cmd = cmd;

                            taskManager.Transfer_Enqueue(sendPack);
                            // As with the other hidden groups, polling resumes only after a
                            // three-second pause following the enqueue.
                            Thread.Sleep(3000);

                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
                sysConfigPacks.Add(sysConfigPack);
            }
            // The caller receives all thirteen packs. Hidden packs are still in the list, marked
            // with IsHide, so the indexes used above stay valid.
            return sysConfigPacks;
        }
    }
}
