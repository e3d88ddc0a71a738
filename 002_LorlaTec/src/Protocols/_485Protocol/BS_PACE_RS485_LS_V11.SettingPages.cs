/*
 * Builds the setting groups this RS485 battery-pack protocol shows: voltage and current
 * calibration, battery count, start-up current limit, intermittent charge, capacity, cycle count,
 * product information, and Ethernet server and client parameters. Each group is a
 * SystemSettingPack holding SystemConfig entries. Each button is a RelayCommand that, when
 * pressed, resolves the BMS, ConfigManager, TaskManager and the CommunicationLink registered under
 * the selected protocol name. Every device request then follows one order on a pool task: stop
 * polling, build one SendPack, enqueue it, resume polling. A request is queued only after
 * StopPolling reports success. The two Ethernet writes build their payloads here with GenCommand
 * and check every text field before queuing anything.
 */
#nullable enable

using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Common;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Controls;
using static LorlaTec.Abstract.CommunicationLink;
using System.Runtime.Versioning;
using System.Security.Cryptography;

using Panuon.UI.Silver;

using UnitsNet;
using UnitsNet.Units;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_RS485_LS_V11 : RS485Protocal
    {
        /// <summary>
        /// 生成系统设置选项
        /// </summary>
        /// <returns></returns>
        override public ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The order in which packs and configs are added here fixes their positions. Handlers
            // below read bms.SystemCfgs[pack].Configs[entry] assuming this order: 1 for current, 6
            // for cycles, 8 and 9 for Ethernet. Inserting, removing or moving a group or entry
            // shifts these indices.
            var result = new ObservableCollection<SystemSettingPack>();

            //电压
            var sys1 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };
            // Base-voltage entry with a calibration button only; no Read or Write is attached. The
            // handler asks the link for CalibrationReferenceVoltage built from the whole BMS and
            // queues it.
            var sys1_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), (double)0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved when the button is pressed, not when the page is
                    // built. The link therefore matches the protocol name ConfigManager holds at
                    // that moment. The BMS used is the one registered in BootStrapper, not the
                    // BmsInstance passed to the constructors.
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    // IsConnect is checked on the calling thread. When disconnected, the click
                    // does nothing and shows no message.
                    if (bms.IsConnect)
                    {
                        // The rest runs on a pool task, so the UI thread does not wait on
                        // StopPolling or on building the command.
                        Task.Factory.StartNew(() =>
                        {
                            // If StopPolling returns false, the task exits at once. The
                            // calibration is not queued and ContinuePolling is not called, so the
                            // click is dropped without notice.
                            if (!taskManager.StopPolling()) return;
                            var command = link.CalibrationReferenceVoltage(bms);

                            // The request is queued while polling is stopped, so it is not
                            // interleaved with polling traffic that was running before the stop.
                            taskManager.Transfer_Enqueue(command);

                            // Polling resumes right after queuing. This handler does not wait for
                            // a device reply first.
                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
            };
            sys1.Configs.Add(sys1_cfg0);

            // Total-voltage entry: same flow as the base-voltage entry, but the link builds
            // CalibrationTotalVoltage. It likewise has no Read or Write.
            var sys1_cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), (double)0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.CalibrationTotalVoltage(bms);

                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
            };
            sys1.Configs.Add(sys1_cfg1);

            result.Add(sys1);

            //电流
            var sys2 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };
            // Charge-current entry with both Calibrate and Reset. Both send
            // CalibrationChargingCurrent; Reset differs only in zeroing this entry's SetValue
            // first.
            var sys2_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), (double)0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.CalibrationChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            
                            // Position [1][0] is the charge-current entry under the build order
                            // above: second pack, first config. The zero is written after polling
                            // stops and just before the command is built. Any read of this entry
                            // by CalibrationChargingCurrent therefore sees 0, not the user's
                            // number, and the user's value is left overwritten.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var command = link.CalibrationChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
            };
            sys2.Configs.Add(sys2_cfg0);

            // Zero-current entry: calibrate only, through CurrentZeroCalibration. Unlike the
            // charge and discharge entries around it, it has no Reset.
            var sys2_cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), (double)0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.CurrentZeroCalibration(bms);

                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
            };
            sys2.Configs.Add(sys2_cfg1);

            // Discharge-current entry, paired the same way as the charge entry: Calibrate and
            // Reset both build CalibrationDisChargingCurrent.
            var sys2_cfg2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), (double)0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.CalibrationDisChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;

                            // Position [1][2] is the discharge entry, third in the current pack.
                            // It is zeroed before the command is built, mirroring the
                            // charge-current reset above. Adding an entry to the current pack
                            // ahead of it would make this zero a different field.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var command = link.CalibrationDisChargingCurrent(bms);

                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
            };
            sys2.Configs.Add(sys2_cfg2);

            result.Add(sys2);

            //电池数量
            var sys3 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            // Battery-count entry, write only. There is no Read command, so the box starts from
            // the 0 given to the constructor.
            var sys3_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), (double)0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;

                            // SetNumberOfBattery receives the whole BMS rather than a number built
                            // here, so the value sent comes from the BMS object's state.
                            var command = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
            };
            sys3.Configs.Add(sys3_cfg0);

            result.Add(sys3);

            //启动限流
            var sys4 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            // Start-up current limit has both directions. Write sends SetCurrentLimitParameters
            // built from the BMS; Read sends ReadCurrentLimitParameters, which needs only the
            // device address.
            var sys4_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), (double)0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.SetCurrentLimitParameters(bms);

                            taskManager.Transfer_Enqueue(command);
                            taskManager.ContinuePolling();
                        });
                    }
                }, false),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // Only the address is passed. Nothing in this handler writes a reply
                            // back into the entry.
                            var command = link.ReadCurrentLimitParameters(bms.Adr);
                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false)
            };
            // Item-source bounds are applied after the initializer and before the entry joins its
            // pack. The Write handler does not compare the entered value against them.
            sys4_cfg0.SetItemSource(1, 1, 350);
            sys4.Configs.Add(sys4_cfg0);

            // This entry uses the key-based constructor with key "0x99_0809" and a title from
            // GlobalMaster. The Write handler fetches it again through
            // GlobalMaster.GetSystemConfig with the same key, so both strings must stay identical.
            var sys4_cfg1 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new[] { "SysConfig_LimitGear" }), (double)0)
            {
                // Shown as a checkbox. Its checked state, read as BValue, is the only input the
                // Write handler uses.
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            // The checkbox picks the control: BValue true sends BmsOnLowCurrent,
                            // false sends BmsOffLowCurrent. ControlCommand is this protocol
                            // instance's own method, so this command is built here rather than by
                            // the resolved link, and no ConfigManager lookup is needed.
                            var command = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.BmsOnLowCurrent : ControlCategory.BmsOffLowCurrent, bms.Adr);
                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false),

                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    // The Read handler sends nothing to the device and never stops or resumes
                    // polling. When connected, it only sets DefaultStatus to true on a pool task.
                    var bms = BootStrapper.Resolve<BMS>();

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DefaultStatus = true;
                        });
                    }
                }, false)
            };
            sys4_cfg1.SetItemSource(5, 1, 100);
            sys4.Configs.Add(sys4_cfg1);

            result.Add(sys4);

            //间歇充电
            var sys5 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            // Intermittent-charge limit is a combo box with Write only. The handler queues
            // SetCapacityReleasePercentage built from the BMS, and there is no Read to fill the
            // box from the device.
            var sys5_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), (double)0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.SetCapacityReleasePercentage(bms);

                            taskManager.Transfer_Enqueue(command);
                            taskManager.ContinuePolling();
                        });
                    }
                }, false)
            };
            sys5_cfg0.SetItemSource(75, 1, 96);
            sys5.Configs.Add(sys5_cfg0);

            result.Add(sys5);

            //剩余电量
            var sys6 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };
            // The three capacity entries carry no commands of their own. The pack-level Read and
            // Write assigned below act on the whole group, and HasRead and HasWrite are set for
            // that pack.
            var sys6_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), (double)0, BmsInstance)
            {
                IsTextBox = true,
            };
            sys6.Configs.Add(sys6_cfg0);

            var sys6_cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), (double)0, BmsInstance)
            {
                IsTextBox = true,
            };
            sys6.Configs.Add(sys6_cfg1);

            var sys6_cfg2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), (double)0, BmsInstance)
            {
                IsTextBox = true,
            };
            sys6.Configs.Add(sys6_cfg2);

            sys6.HasRead = true;
            sys6.HasWrite = true;
            sys6.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // One request per click covers the capacity group, built from the BMS
                        // state by SetPACKCapacityInfo. The separate text boxes are not sent one
                        // by one.
                        var command = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(command);

                        taskManager.ContinuePolling();
                    });
                }
            }, false);
            sys6.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The group read needs only the address. One GetPACKCapacityInfo request
                        // is queued for all three capacity entries.
                        var command = link.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(command);

                        taskManager.ContinuePolling();
                    });
                }
            }, false);
            result.Add(sys6);

            //循环
            var sys7 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            // Cycle-count entry, write only, with a range check before anything is resolved beyond
            // the BMS.
            var sys7_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), (double)0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();

                    // Position [6][0] is the cycle-count entry, the seventh pack. The check runs
                    // on the UI thread before the connection test. Values 0 through 65534 pass;
                    // 65535 and negatives are ignored with no message. Example: 65534 is queued,
                    // 65535 and -1 are not.
                    if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var cmd = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (!taskManager.StopPolling()) return;
                                // SetNumberOfCharges takes the whole BMS, so it reads the same
                                // entry that was just range-checked.
                                var command = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(command);

                                taskManager.ContinuePolling();
                            });
                        }
                    }
                }, false)
            };
            sys7_cfg0.SetItemSource(0, 1, 65535);
            sys7.Configs.Add(sys7_cfg0);

            result.Add(sys7);

            //产品信息
            var sys8 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            // Product-information entries are marked IsText, so their values are strings, not the
            // numeric SetValue. Both are write only: this one queues SetBMSProductInformation.
            var sys8_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false)
            };
            sys8.Configs.Add(sys8_cfg0);

            // Same text-entry flow as the entry above, but for the pack's product string via
            // SetPACKProductInformation.
            var sys8_cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var cmd = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling()) return;
                            var command = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(command);

                            taskManager.ContinuePolling();
                        });
                    }
                }, false)
            };
            sys8.Configs.Add(sys8_cfg1);

            result.Add(sys8);

            //以太网服务端设置
            var sys9 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("EthernetServer") };
            // The six server fields are text entries with no commands of their own. The pack-level
            // Write reads them by position: 0 local IP, 1 MAC, 2 mask, 3 gateway, 4 DNS, 5 port.
            var sys9_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("LocalIP"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys9.Configs.Add(sys9_cfg0);
            var sys9_cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MAC"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys9.Configs.Add(sys9_cfg1);
            var sys9_cfg2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mask"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys9.Configs.Add(sys9_cfg2);
            var sys9_cfg3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Gateway"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys9.Configs.Add(sys9_cfg3);
            var sys9_cfg4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DNS"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys9.Configs.Add(sys9_cfg4);
            var sys9_cfg5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("LocalPort"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys9.Configs.Add(sys9_cfg5);
            sys9.HasRead = true;
            // Read queues GetSpecialPara with the address only. The client pack's Read queues the
            // same request.
            sys9.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var command = link.GetSpecialPara(bms.Adr);
                        taskManager.Transfer_Enqueue(command);

                        taskManager.ContinuePolling();
                    });
                }
            }, false);
            sys9.HasWrite = true;
            sys9.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The payload is assembled here, not by the link. Every field is checked
                        // first, and any failure leaves the queue untouched.
                        SendPack command = new SendPack();
                        // 25 bytes: data[0] index, [1..4] local IP, [5..10] MAC, [11..14] mask,
                        // [15..18] gateway, [19..22] DNS, [23..24] port. The leading 5 in the size
                        // counts the index byte plus the IP.
                        byte[] data = new byte[5 + 6 + 4 + 4 + 4 + 2];

                        data[0] = 0x00;  // Index
                        // Position [8] is the Ethernet server pack. IsIPAddress returns null when
                        // the text is rejected; otherwise its first four bytes are copied in
                        // order.
                        var lip = IsIPAddress(bms.SystemCfgs[8].Configs[0].SetStrValue);
                        // On a failed field, an error notice is shown on the UI thread through
                        // DispatcherHelper, polling resumes and the task returns, so nothing is
                        // queued. Every field below repeats this pattern.
                        if (lip == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            // ContinuePolling is required on this early exit because StopPolling
                            // already succeeded; returning without it would leave polling stopped.
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            data[1] = lip[0];
                            data[2] = lip[1];
                            data[3] = lip[2];
                            data[4] = lip[3];
                        }

                        // StringToByteArray turns the MAC text into bytes. Six of them are copied
                        // into data[5..10], so a non-null result must hold at least six bytes.
                        var lmac = StringToByteArray(bms.SystemCfgs[8].Configs[1].SetStrValue);
                        if (lmac == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("MACNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            data[5] = lmac[0];
                            data[6] = lmac[1];
                            data[7] = lmac[2];
                            data[8] = lmac[3];
                            data[9] = lmac[4];
                            data[10] = lmac[5];
                        }

                        // The mask goes through the same IP parser and shows the same IPNotice on
                        // failure as the local IP.
                        var lMask = IsIPAddress(bms.SystemCfgs[8].Configs[2].SetStrValue);
                        if (lMask == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            data[11] = lMask[0];
                            data[12] = lMask[1];
                            data[13] = lMask[2];
                            data[14] = lMask[3];
                        }

                        // Gateway: same four-byte parse and failure path, written to data[15..18].
                        var lGateway = IsIPAddress(bms.SystemCfgs[8].Configs[3].SetStrValue);
                        if (lGateway == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            data[15] = lGateway[0];
                            data[16] = lGateway[1];
                            data[17] = lGateway[2];
                            data[18] = lGateway[3];
                        }

                        // DNS: same four-byte parse and failure path, written to data[19..22].
                        var lDNS = IsIPAddress(bms.SystemCfgs[8].Configs[4].SetStrValue);
                        if (lDNS == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            data[19] = lDNS[0];
                            data[20] = lDNS[1];
                            data[21] = lDNS[2];
                            data[22] = lDNS[3];
                        }
                        // The port must parse as an int. Non-numeric text shows ErrNotice1 rather
                        // than the IP notice, then takes the same resume-and-return path.
                        if (!int.TryParse(bms.SystemCfgs[8].Configs[5].SetStrValue, out int lPort))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        // The port is written big-endian, high byte first. Example: 502 is 0x01F6,
                        // giving data[23] = 0x01 and data[24] = 0xF6.
                        data[23] = (byte)(lPort >> 8);
                        data[24] = (byte)(lPort & 0xff);

                        // Command byte 0xF2 is shared with the client write below. The two
                        // payloads differ in data[0]: 0x00 here, 0x01 there.
                        byte cm = 0xF2;
                        // GenCommand builds the frame from the payload, device address and command
                        // byte. The SendPack carries both the framed bytes and the command byte on
                        // its own.
                        byte[] pack = GenCommand(data, bms.Adr, cm);

                        command.Command = pack;
                        command.Cmd = cm;
                        taskManager.Transfer_Enqueue(command);

                        taskManager.ContinuePolling();
                    });
                }
            }, false);
            // The server pack is added after its Write is assigned, so the collection holds it
            // fully configured.
            result.Add(sys9);

            //以太网客户端设置
            var sys10 = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("EthernetClient") };
            // Client fields are read by position in the Write below: 0 remote IP, 1 remote port.
            var sys10_cfg0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("RemoteIP"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys10.Configs.Add(sys10_cfg0);
            var sys10_cfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("RemotePort"), (double)0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
            };
            sys10.Configs.Add(sys10_cfg1);
            sys10.HasRead = true;
            sys10.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // This is the same GetSpecialPara request as the server pack's Read, so
                        // either Read button queues identical traffic.
                        var command = link.GetSpecialPara(bms.Adr);
                        taskManager.Transfer_Enqueue(command);

                        taskManager.ContinuePolling();
                    });
                }
            }, false);
            sys10.HasWrite = true;
            sys10.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        SendPack command = new SendPack();
                        // 7 bytes: data[0] index 0x01, [1..4] remote IP, [5..6] remote port.
                        byte[] data = new byte[1 + 4 + 2];

                        data[0] = 0x01;  // Index
                        // Position [9] is the client pack. An invalid IP shows IPNotice, resumes
                        // polling and returns without queuing.
                        var rip = IsIPAddress(bms.SystemCfgs[9].Configs[0].SetStrValue);
                        if (rip == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            data[1] = rip[0];
                            data[2] = rip[1];
                            data[3] = rip[2];
                            data[4] = rip[3];
                        }

                        // A non-numeric remote port shows ErrNotice1 and exits the same way, with
                        // polling resumed.
                        if (!int.TryParse(bms.SystemCfgs[9].Configs[1].SetStrValue, out int rPort))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"),
                                    ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                    3, MessageBoxIcon.Error);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        // Same big-endian split as the server port. Example: 8080 is 0x1F90,
                        // giving data[5] = 0x1F and data[6] = 0x90.
                        data[5] = (byte)(rPort >> 8);
                        data[6] = (byte)(rPort & 0xff);

                        // Same 0xF2 command as the server write; the framed packet differs only in
                        // its shorter payload and its index byte.
                        byte cm = 0xF2;
                        byte[] pack = GenCommand(data, bms.Adr, cm);

                        command.Command = pack;
                        command.Cmd = cm;
                        taskManager.Transfer_Enqueue(command);

                        taskManager.ContinuePolling();
                    });
                }
            }, false);
            result.Add(sys10);

            // Returns ten packs in build order. Every positional index used by the handlers above
            // depends on this order staying as built.
            return result;
        }
    }
}
