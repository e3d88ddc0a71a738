/*
 * Builds the settings pages that this RS-232 protocol class exposes for a battery management
 * system: voltage and current calibration, battery count, start-up current and limit gear,
 * intermittent charge limit, capacity, cycle counts and product information. Each page is a
 * SystemSettingPack holding SystemConfig entries, and their Calibration, Reset, Write or Read
 * RelayCommands resolve the shared BMS, ConfigManager, TaskManager and CommunicationLink only when
 * the command runs. Most device commands follow one order: check the connection, pause polling on
 * a worker task, enqueue one frame, then resume polling. Some commands reach entries by fixed page
 * and entry indexes, so the order in which pages and entries are added matters.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Panuon.UI.Silver.Core;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RENNOLIA_V11 : RS232Protocal
    {
        /// <summary>
        /// Returns a fresh collection on every call and sends nothing to the device itself; frames
        /// are only built and queued later, when the UI invokes one of the commands attached below.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Pages are appended in display order, giving indexes 0 to 8: voltage, current,
            // battery count, start-up current, intermittent charge, capacity, cycle count, product
            // info and temperature cycle counts. The Reset and cycle-count commands depend on
            // indexes 1 and 6 of this order.
            var stm = new ObservableCollection<SystemSettingPack>();

            //电压校正
            var ssp1 = new SystemSettingPack(BmsInstance);
            ssp1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // Each entry is built with a localized label, an initial value of 0 and the shared
            // BmsInstance; the Can* flag is set next to the command it goes with.
            var scfg1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            scfg1_1.IsTextBox = true;
            scfg1_1.CanCalibration = true;
            // Services are resolved each time the command runs rather than captured when the page
            // is built. This means the link always matches the protocol that
            // ConfigManager.SelectedProtocolName names at that moment. When the BMS is not
            // connected, the command returns without sending anything or giving any feedback.
            scfg1_1.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var adr = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(adr.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task, so the UI thread returns at once
                    // and is not held while polling is paused.
                    Task.Factory.StartNew(() =>
                    {
                        // Polling is paused before the frame is queued. If StopPolling reports
                        // false, no frame is built or enqueued and ContinuePolling is not called
                        // here.
                        if (taskManager.StopPolling(true))
                        {
                            // The link receives the whole BMS object, so it builds the frame from
                            // whatever the BMS holds when the task runs, not from a value captured
                            // when this page was built.
                            var msg = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(msg);
                            // Polling resumes straight after the enqueue; this command does not
                            // wait for a reply of its own.
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ssp1.Configs.Add(scfg1_1);

            // Same sequence as the base-voltage entry; only the link method that builds the frame
            // differs.
            var scfg1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            scfg1_2.IsTextBox = true;
            scfg1_2.CanCalibration = true;
            scfg1_2.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var msg = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ssp1.Configs.Add(scfg1_2);
            stm.Add(ssp1);

            //电流
            var ssp2 = new SystemSettingPack(BmsInstance);
            ssp2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");


            // Charge current is the first entry on the second page. Index [1][0] in its Reset
            // command depends on that position.
            var scfg2_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            scfg2_1.CanCalibration = true;
            scfg2_1.IsTextBox = true;
            scfg2_1.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var msg = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }

            });
            scfg2_1.CanReset = true;
            // Reset sends no separate reset frame. It forces the set value to 0 and then sends the
            // same charge-current calibration frame, so the device is calibrated with 0.
            scfg2_1.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Page 1, entry 0 is the charge-current entry in the order built here.
                            // The value is zeroed on the worker task, after polling is paused and
                            // before the frame is built from the BMS, so the frame is built after
                            // the value is set to 0.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var msg = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }

            });
            ssp2.Configs.Add(scfg2_1);

            // Zero-current calibration has no Reset command. Its place as entry 1 puts discharge
            // current at entry 2 of this page.
            var scfg2_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            scfg2_2.IsTextBox = true;
            scfg2_2.CanCalibration = true;
            scfg2_2.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Builds a zero-point calibration frame rather than a value
                            // calibration; otherwise it uses the same pause, enqueue and resume
                            // steps.
                            var msg = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ssp2.Configs.Add(scfg2_2);

            // Discharge current is the third entry on the current page, at index [1][2], which its
            // Reset command uses.
            var scfg2_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            scfg2_3.CanCalibration = true;
            scfg2_3.IsTextBox = true;
            scfg2_3.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var msg = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }

            });
            scfg2_3.CanReset = true;
            // Works like the charge-current Reset: the set value is zeroed, then the discharge
            // calibration frame is sent, so the device receives a calibration with 0.
            scfg2_3.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Index [1][2] reaches this entry only while zero current stays in
                            // front of it on the second page.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var msg = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }

            });
            ssp2.Configs.Add(scfg2_3);

            stm.Add(ssp2);

            var ssp3 = new SystemSettingPack(BmsInstance);
            ssp3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");


            // Battery count can be written only; no Read command is attached to this entry.
            var scfg3_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            scfg3_1.IsTextBox = true;
            scfg3_1.CanWrite = true;
            scfg3_1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The count sent is taken from the BMS object when the task runs.
                            var msg = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ssp3.Configs.Add(scfg3_1);

            stm.Add(ssp3);



            //启动允许电流
            var ssp4 = new SystemSettingPack(BmsInstance);
            ssp4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");



            var scfg4_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            scfg4_1.SetItemSource(1, 1, 350);
            scfg4_1.CanWrite = true;
            scfg4_1.IsTextBox = true;
            // Write builds its frame from the BMS, while the Read below passes only
            // bms.SelectPack.
            scfg4_1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var num = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(num.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var msg = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            scfg4_1.CanRead = true;
            // Read only queues a request frame for the selected pack; this method does not handle
            // the reply.
            scfg4_1.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var num = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(num.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var msg = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            ssp4.Configs.Add(scfg4_1);
            // Unlike the other entries, this one uses a constructor that takes a string key, a
            // label from GlobalMaster and no BmsInstance. The Write command looks the entry up
            // again through GlobalMaster.GetSystemConfig with this same key, so the two strings
            // must stay identical.
            var scfg4_2 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            scfg4_2.SetItemSource(5, 1, 100);
            // The value is edited as a check box, and the Write command reads it as the boolean
            // BValue.
            scfg4_2.IsCheckBox = true;
            scfg4_2.CanWrite = true;
            // This Write resolves no ConfigManager or link. The frame comes from this class's own
            // ControlCommand, so it does not follow the selected protocol name.
            scfg4_2.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            var isw = GlobalMaster.GetSystemConfig("0x99_0809").BValue;
                            // A checked box (BValue true) sends TSOFF and an unchecked box sends
                            // TSON, aimed at bms.SelectPack. For example, ticking the box and
                            // pressing Write queues a TSOFF control frame.
                            var frame = ControlCommand(isw ? ControlCategory.TSOFF : ControlCategory.TSON, bms.SelectPack);
                            taskManager.Transfer_Enqueue(frame);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            scfg4_2.CanRead = true;
            // Read sends no frame and does not pause polling. When connected, it only sets
            // DefaultStatus to true on a worker task.
            scfg4_2.Read = new RelayCommand(() =>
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

            ssp4.Configs.Add(scfg4_2);

            stm.Add(ssp4);

            //间歇充电设置
            var ssp5 = new SystemSettingPack(BmsInstance);
            ssp5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");


            var scfg5_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // This is the only combo-box entry on these pages. Its choices come from the
            // SetItemSource call below rather than free text.
            scfg5_1.IsComboBox = true;
            scfg5_1.SetItemSource(75, 1, 96);
            scfg5_1.CanWrite = true;
            scfg5_1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var pwd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(pwd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The percentage sent is read from the BMS when the task runs.
                            var msg = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ssp5.Configs.Add(scfg5_1);
            stm.Add(ssp5);

            //剩余容量，满充容量，设计容量
            var ssp9 = new SystemSettingPack(BmsInstance);
            ssp9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");


            // The three capacity entries have no commands of their own; reading and writing are
            // handled at page level.
            var scfg9_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            scfg9_1.IsTextBox = true;
            ssp9.Configs.Add(scfg9_1);
            var scfg9_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            scfg9_2.IsTextBox = true;
            ssp9.Configs.Add(scfg9_2);
            var scfg9_3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            scfg9_3.IsTextBox = true;
            ssp9.Configs.Add(scfg9_3);

            // HasRead and HasWrite attach the commands to the page as a whole, so one press of
            // Write or Read covers all three capacity entries together.
            ssp9.HasRead = true;
            ssp9.HasWrite = true;
            ssp9.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var num = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(num.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The frame is built from the whole BMS object, not from the three
                            // entries directly.
                            var msg = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            ssp9.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var soc = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(soc.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Read passes only the selected pack, matching the other read
                            // requests.
                            var msg = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            stm.Add(ssp9);


            //循环次数
            var ssp10 = new SystemSettingPack(BmsInstance);
            // This page and the temperature page at the end share the "SysConfig_Circle" title
            // key, so both appear under the same heading.
            ssp10.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");


            var scfg10_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            scfg10_1.SetItemSource(0, 1, UInt16.MaxValue);
            scfg10_1.IsTextBox = true;
            scfg10_1.CanWrite = true;
            scfg10_1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Values from 0 up to 65534 pass this check. For example, 65535 or -1 fails, and
                // the command then does nothing, not even resolving services. Index [6][0] is the
                // cycle-count entry only while this page remains seventh in the build order.
                if (bms.SystemCfgs[6].Configs[0].SetValue < UInt16.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var num = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(num.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        // The connection check happens after the range check, so a value that
                        // fails the range check is dropped even when the BMS is connected.
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                var msg = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(msg);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }
            });
            ssp10.Configs.Add(scfg10_1);

            stm.Add(ssp10);

            //产品信息
            var ssp11 = new SystemSettingPack(BmsInstance);
            ssp11.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            // IsText together with IsTextBox marks product information as free text rather than a
            // number.
            var scfg11_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            scfg11_1.IsText = true;
            scfg11_1.IsTextBox = true;
            scfg11_1.CanWrite = true;
            scfg11_1.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var val = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(val.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // The BMS and pack product information are written by separate frames,
                            // one per entry, each with its own pause and resume.
                            var msg = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ssp11.Configs.Add(scfg11_1);

            var scfg11_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            scfg11_2.IsText = true;
            scfg11_2.IsTextBox = true;
            scfg11_2.CanWrite = true;
            scfg11_2.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var acin = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(acin.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // Same steps as the BMS product entry, using the pack product frame.
                            var msg = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
            ssp11.Configs.Add(scfg11_2);

            stm.Add(ssp11);



            //循环次数
            var ssp12 = new SystemSettingPack(BmsInstance);
            // Entries on this page are labelled by putting a temperature band in front of the
            // localized cycle-times text. For example, the first label is "-20℃-0℃" followed by
            // that text. The bands run from -20℃ to 60℃ in five steps.
            ssp12.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");


            var scfg12_1 = new SystemConfig($"-20℃-0℃{ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes")}", 0, BmsInstance);
            scfg12_1.IsTextBox = true;
            ssp12.Configs.Add(scfg12_1);
            var scfg12_2 = new SystemConfig($"0℃-15℃{ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes")}", 0, BmsInstance);
            scfg12_2.IsTextBox = true;
            ssp12.Configs.Add(scfg12_2);

            var scfg12_3 = new SystemConfig($"15℃-35℃{ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes")}", 0, BmsInstance);
            scfg12_3.IsTextBox = true;
            ssp12.Configs.Add(scfg12_3);

            var scfg12_4 = new SystemConfig($"35℃-50℃{ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes")}", 0, BmsInstance);
            scfg12_4.IsTextBox = true;
            ssp12.Configs.Add(scfg12_4);

            var scfg12_5 = new SystemConfig($"50℃-60℃{ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes")}", 0, BmsInstance);
            scfg12_5.IsTextBox = true;
            ssp12.Configs.Add(scfg12_5);

            // The page can only be read: HasWrite is not set and no Write command is assigned, so
            // the five counts cannot be sent back from here.
            ssp12.HasRead = true;
            ssp12.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var adrs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(adrs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            // One GetSpecialPara request for the selected pack covers all five
                            // temperature-band entries.
                            var msg = link.GetSpecialPara(bms.SelectPack);
                            taskManager.Transfer_Enqueue(msg);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });

            stm.Add(ssp12);

            // The collection is handed back unchanged; pages are not added or reordered after this
            // point.
            return stm;
        }
    }
}
