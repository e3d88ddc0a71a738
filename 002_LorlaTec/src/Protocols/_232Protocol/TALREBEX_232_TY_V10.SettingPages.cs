/*
 * Builds the settings groups the UI shows for this RS-232 protocol. Each group is a
 * SystemSettingPack holding SystemConfig entries, and each writable, readable, calibratable or
 * resettable entry or group gets a RelayCommand. Nearly every command runs the same way: it
 * resolves its services from BootStrapper when clicked, does nothing unless the BMS is connected,
 * and then, on a background task, stops polling, enqueues one packet and resumes polling. Most
 * packets come from CommunicationLink methods, but the voltage- and temperature-difference groups
 * build theirs here with GenCommand. Several commands read bms.SystemCfgs by fixed indices that
 * match the order in which this method adds groups and entries, so keep the two in step when
 * reordering.
 */
using System.Collections.ObjectModel;

using System.Threading.Tasks;


using GalaSoft.MvvmLight.Command;

using log4net;

using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_TY_V10:RS232Protocal
    {
        /// <summary>
        /// 获取系统设置参数
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups are appended in display order, so each group's position (0 to 9) is fixed by
            // where it is added. The index-based lookups into bms.SystemCfgs further down line up
            // with those positions.
            ObservableCollection<SystemSettingPack> systems = new ObservableCollection<SystemSettingPack>();

            #region 主机参数配置
            // Position 0 holds two voltage entries. They offer only calibration, with no separate
            // read or write command.
            SystemSettingPack pack1 = new SystemSettingPack(BmsInstance);
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            //基准电压
            SystemConfig config1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            config1.IsTextBox = true;
            config1.CanCalibration = true;
            // The services are resolved when the command runs, not when the page is built, so the
            // link follows whatever protocol is selected at click time. When the BMS is not
            // connected the click is silently ignored.
            config1.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // The serial exchange runs off the UI thread. StopPolling acts as a gate: if
                    // it returns false, nothing is enqueued and ContinuePolling is not called
                    // here, so the click is dropped with no retry.
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The link builds the calibration packet from the whole bms object.
                            // Polling resumes right after queuing, and this code neither waits for
                            // nor checks a reply.
                            var pack = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack1.Configs.Add(config1);
            // The total-voltage entry follows the same stop, enqueue, resume pattern, using
            // CalibrationTotalVoltage.
            SystemConfig config2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            config2.IsTextBox = true;
            config2.CanCalibration = true;
            // The command differs from the reference-voltage one only in the link method that
            // builds the packet.
            config2.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack1.Configs.Add(config2);
            systems.Add(pack1);
            #endregion
            #region 电流标定
            // Position 1 holds charge current at entry 0, zero current at entry 1 and discharge
            // current at entry 2. The two Reset commands below address entries 0 and 2 by index.
            SystemSettingPack pack2 = new SystemSettingPack(BmsInstance);
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig config3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            config3.CanCalibration = true;
            config3.IsTextBox = true;
            // Charge-current calibration sends the packet from CalibrationChargingCurrent for the
            // current bms state.
            config3.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            // Reset is the same calibration sent with a zero set value. It clears the entry first
            // and then reuses CalibrationChargingCurrent.
            config3.CanReset = true;
            config3.Reset = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // SystemCfgs[1].Configs[0] lines up with this group's charge-current
                            // entry. It is zeroed only after StopPolling succeeds, so a failed
                            // stop leaves the typed value as it was. On success the user's entry
                            // is overwritten with 0.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            var pack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack2.Configs.Add(config3);
            SystemConfig config4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            config4.IsTextBox = true;
            config4.CanCalibration = true;
            // The zero-current entry uses CurrentZeroCalibration and, unlike its two neighbours,
            // has no Reset command.
            config4.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack2.Configs.Add(config4);
            SystemConfig config5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            config5.CanCalibration = true;
            config5.IsTextBox = true;
            // Discharge-current calibration mirrors the charge-current one, using
            // CalibrationDisChargingCurrent.
            config5.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            config5.CanReset = true;
            // This Reset mirrors the charge-current Reset, but for entry 2.
            config5.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // Index 1 and entry 2 line up with this group's discharge-current
                            // entry, which is zeroed before the calibration packet is built.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var pack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack2.Configs.Add(config5);
            systems.Add(pack2);
            #endregion
            #region 201_0205 BMS个数设定
            // Position 2 is a single writable count with no Read command.
            SystemSettingPack pack3 = new SystemSettingPack(BmsInstance);
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig config6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            config6.IsTextBox = true;
            config6.CanWrite = true;
            // SetNumberOfBattery receives the whole bms. Every link-based write in this method
            // passes bms, while the link-based reads pass only bms.SelectPack.
            config6.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack3.Configs.Add(config6);
            systems.Add(pack3);
            #endregion
            #region 201_020A 启动电流设定
            // Position 3 mixes two kinds of entry. The first uses the BmsInstance-bound
            // constructor and the link. The second is keyed by a string and handled through
            // GlobalMaster and this class's ControlCommand.
            SystemSettingPack pack4 = new SystemSettingPack(BmsInstance);
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig config7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            config7.SetItemSource(1, 1, 350);
            config7.CanWrite = true;
            config7.IsTextBox = true;
            // The write is sent through SetCurrentLimitParameters. The matching Read below uses
            // ReadCurrentLimitParameters.
            config7.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.SetCurrentLimitParameters(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            config7.CanRead = true;
            config7.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // A read only queues a request for the selected pack. Whatever fills
                            // the entry afterwards happens outside this method.
                            var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack4.Configs.Add(config7);
            // This entry uses a different constructor: it takes the key 0x99_0809, gets its title
            // from GlobalMaster instead of ResourceManager, and is not given BmsInstance. The
            // Write command below finds the entry again by that same key.
            SystemConfig config8 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            config8.SetItemSource(5, 1, 100);
            config8.IsCheckBox = true;
            config8.CanWrite = true;
            // This Write resolves no ConfigManager or link. It builds its packet with this class's
            // ControlCommand for the selected pack.
            config8.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The checkbox state picks the control: a true BValue sends
                            // Unlock_Gear and false sends Lock_Gear. The lookup string must stay
                            // equal to the key passed to the constructor, or the lookup will not
                            // find this entry.
                            var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Unlock_Gear : ControlCategory.Lock_Gear, bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });

                }
            });
            config8.CanRead = true;
            // Read sends no packet and leaves polling alone. When connected, it only sets
            // DefaultStatus to true from a background task.
            config8.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });

                }
            });
            pack4.Configs.Add(config8);
            systems.Add(pack4);
            #endregion
            #region 201_020B 间歇性充电设定
            // Position 4 holds one combo-box entry with a Write command and no Read.
            SystemSettingPack pack5 = new SystemSettingPack(BmsInstance);
            pack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig config9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            config9.IsComboBox = true;
            config9.SetItemSource(75, 1, 96);
            config9.CanWrite = true;
            config9.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The write is sent through SetCapacityReleasePercentage, built from
                            // the whole bms.
                            var pack = link.SetCapacityReleasePercentage(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack5.Configs.Add(config9);
            systems.Add(pack5);
            #endregion
            #region 201_020C 容量上报
            // Position 5 holds three capacity entries that have no commands of their own. HasRead
            // and HasWrite put one Read and one Write on the group as a whole.
            SystemSettingPack pack6 = new SystemSettingPack(BmsInstance);
            pack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig config10 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            config10.IsTextBox = true;
            pack6.Configs.Add(config10);
            SystemConfig config11 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            config11.IsTextBox = true;
            pack6.Configs.Add(config11);
            SystemConfig config12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            config12.IsTextBox = true;
            pack6.Configs.Add(config12);
            pack6.HasRead = true;
            pack6.HasWrite = true;
            // One write covers all three entries: SetPACKCapacityInfo builds a single packet from
            // bms, and it is enqueued once.
            pack6.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.SetPACKCapacityInfo(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            // The group read asks GetPACKCapacityInfo for the selected pack only.
            pack6.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systems.Add(pack6);
            #endregion
            #region 201_0217 BMS包人工执行循环全参数上报次数
            // Position 6 holds one writable counter, validated before it is sent.
            SystemSettingPack pack7 = new SystemSettingPack(BmsInstance);
            pack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig config13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            config13.SetItemSource(0, 1,65535);
            config13.IsTextBox = true;
            config13.CanWrite = true;
            config13.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // This range check runs before the connection check and reads the entry by index,
                // where SystemCfgs[6].Configs[0] lines up with this group's only entry. Only
                // values from 0 up to but not including 65535 are sent, so 100 passes, while -1 or
                // 65535 make the click do nothing, with no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue>=0)
                {
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling())
                            {
                                // SetNumberOfCharges builds the packet from bms once the range
                                // check and the connection check have both passed.
                                var pack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling();
                            }
                        });
                    }
                }
            });
            pack7.Configs.Add(config13);
            systems.Add(pack7);
            #endregion
            #region 7平台
            #region 201_0203 产品型号
            // Position 7 holds two text entries (IsText) that are write-only, each with its own
            // link method.
            SystemSettingPack pack8 = new SystemSettingPack(BmsInstance);
            pack8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig config14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            config14.IsText = true;
            config14.IsTextBox = true;
            config14.CanWrite = true;
            config14.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The BMS product info is sent through SetBMSProductInformation.
                            var pack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack8.Configs.Add(config14);
            SystemConfig config15 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            config15.IsText = true;
            config15.IsTextBox = true;
            config15.CanWrite = true;
            config15.CanWrite = true;
            config15.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            // The PACK product info is sent through SetPACKProductInformation,
                            // following the same pattern as the entry above.
                            var pack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack8.Configs.Add(config15);
            systems.Add(pack8);
            #endregion
            #region 20AA_0A20A0 单体电压差
            // Position 8 holds four voltage-difference entries that are read and written as one
            // group. Its packets are assembled here instead of by the link.
            SystemSettingPack pack9 = new SystemSettingPack(BmsInstance);
            pack9.Title = ResourceManager.Current.GetStringResourceByKey("VolDiffSetting");
            SystemConfig config16 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CHGVDiffAlarm"), 0, BmsInstance);
            config16.IsTextBox = true;
            pack9.Configs.Add(config16);
            SystemConfig config17 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CHGVDiffAlarmRec"), 0, BmsInstance);
            config17.IsTextBox = true;
            pack9.Configs.Add(config17);
            SystemConfig config18 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DSGVDiffAlarm"), 0, BmsInstance);
            config18.IsTextBox = true;
            pack9.Configs.Add(config18);
            SystemConfig config19 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DSGVDiffAlarmRec"), 0, BmsInstance);
            config19.IsTextBox = true;
            pack9.Configs.Add(config19);
            pack9.HasWrite = true;
            pack9.HasRead = true;
            // The link is resolved as in the other commands, but the packet is built directly with
            // GenCommand.
            pack9.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack sendPack = new SendPack();
                            // 0xF2 is passed to GenCommand and also stored in sendPack.Cmd. The
                            // group's Read uses 0xF1.
                            var cmd = 0xF2;
                            // The eight bytes are four 16-bit values, high byte first, in the
                            // order the entries were added: CHGVDiffAlarm, CHGVDiffAlarmRec,
                            // DSGVDiffAlarm, DSGVDiffAlarmRec. For example, 300 becomes 0x01,
                            // 0x2C. Values go out unscaled, unlike the temperature group. The int
                            // cast drops any fraction, and bits above 16 are lost, so 70000
                            // arrives as 4464.
                            byte[] data = new byte[8];
                            data[0] = (byte)((int)bms.SystemCfgs[8].Configs[0].SetValue >> 8);
                            data[1] = (byte)(int)bms.SystemCfgs[8].Configs[0].SetValue;
                            data[2] = (byte)((int)bms.SystemCfgs[8].Configs[1].SetValue >> 8);
                            data[3] = (byte)(int)bms.SystemCfgs[8].Configs[1].SetValue;
                            data[4] = (byte)((int)bms.SystemCfgs[8].Configs[2].SetValue >> 8);
                            data[5] = (byte)(int)bms.SystemCfgs[8].Configs[2].SetValue;
                            data[6] = (byte)((int)bms.SystemCfgs[8].Configs[3].SetValue >> 8);
                            data[7] = (byte)(int)bms.SystemCfgs[8].Configs[3].SetValue;
                            // GenCommand frames the payload for the selected pack. Both the framed
                            // bytes and the command byte are copied into the SendPack before it is
                            // queued.
                            var command = GenCommand(data, bms.SelectPack, (byte)cmd);
                            sendPack.Command = command;
                            sendPack.Cmd = (byte)cmd;
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack9.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack sendPack = new SendPack();
                            var cmd = 0xF1;
                            // The read request carries an empty payload. Only the command byte
                            // 0xF1 and the selected pack go into GenCommand.
                            var command = GenCommand(new byte[] { }, bms.SelectPack, (byte)cmd);
                            sendPack.Command = command;
                            sendPack.Cmd = (byte)cmd;
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systems.Add(pack9);
            #endregion
            #region 20AA_0A20B0 单体温度差
            // Position 9 uses the same four-value layout and group-level commands as position 8,
            // but with command bytes 0xF0 for write and 0xEF for read.
            SystemSettingPack pack10 = new SystemSettingPack(BmsInstance);
            pack10.Title = ResourceManager.Current.GetStringResourceByKey("TemDiffSetting");
            SystemConfig config20 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CHGTDiffAlarm"), 0, BmsInstance);
            config20.IsTextBox = true;
            pack10.Configs.Add(config20);
            SystemConfig config21 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CHGTDiffAlarmRec"), 0, BmsInstance);
            config21.IsTextBox = true;
            pack10.Configs.Add(config21);
            SystemConfig config22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DSGTDiffAlarm"), 0, BmsInstance);
            config22.IsTextBox = true;
            pack10.Configs.Add(config22);
            SystemConfig config23 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DSGTDiffAlarmRec"), 0, BmsInstance);
            config23.IsTextBox = true;
            pack10.Configs.Add(config23);
            pack10.HasWrite = true;
            pack10.HasRead = true;
            // Entries are read from SystemCfgs[9], which lines up with this group, in the same
            // order as listed for the voltage group.
            pack10.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack sendPack = new SendPack();
                            var cmd = 0xF0;
                            byte[] data = new byte[8];
                            // The temperature-difference values are multiplied by 10 before
                            // packing, so the device gets tenths of the unit shown. For example, 5
                            // becomes 50, sent as 0x00, 0x32, and 5.5 is sent as 55. Inputs above
                            // 6553 overflow the 16-bit field.
                            data[0] = (byte)((int)(bms.SystemCfgs[9].Configs[0].SetValue * 10) >> 8);
                            data[1] = (byte)((int)(bms.SystemCfgs[9].Configs[0].SetValue * 10));
                            data[2] = (byte)((int)(bms.SystemCfgs[9].Configs[1].SetValue * 10) >> 8);
                            data[3] = (byte)((int)(bms.SystemCfgs[9].Configs[1].SetValue * 10));
                            data[4] = (byte)((int)(bms.SystemCfgs[9].Configs[2].SetValue * 10) >> 8);
                            data[5] = (byte)((int)(bms.SystemCfgs[9].Configs[2].SetValue * 10));
                            data[6] = (byte)((int)(bms.SystemCfgs[9].Configs[3].SetValue * 10) >> 8);
                            data[7] = (byte)((int)(bms.SystemCfgs[9].Configs[3].SetValue * 10));
                            // The scaled bytes are framed for the selected pack and queued under
                            // command byte 0xF0.
                            var command = GenCommand(data, bms.SelectPack, (byte)cmd);
                            sendPack.Command = command;
                            sendPack.Cmd = (byte)cmd;
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            pack10.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling())
                        {
                            SendPack sendPack = new SendPack();
                            // Like the voltage read, this request sends an empty payload and
                            // differs only in its command byte.
                            var cmd = 0xEF;
                            var command = GenCommand(new byte[] { }, bms.SelectPack, (byte)cmd);
                            sendPack.Command = command;
                            sendPack.Cmd = (byte)cmd;
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling();
                        }
                    });
                }
            });
            systems.Add(pack10);
            #endregion
            #endregion
            // Each call builds a fresh collection with new entries and commands. Nothing in this
            // method caches or reuses an earlier result.
            return systems;
        }


    }
}
