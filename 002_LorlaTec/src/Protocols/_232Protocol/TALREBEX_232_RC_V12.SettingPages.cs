/*
 * Builds the screens and outgoing frames that this protocol variant uses for its temperature,
 * parameter and system-setting pages. The temperature and parameter builders start from shared
 * helpers or the base pages and add this variant's rows. The protection setters pack values from
 * BmsCfgs and FormCfg1 into byte payloads, and RCVoltageGroup splices extra fields into the base
 * voltage layout. GenSystemSettingPack creates the system packs and binds RelayCommands to them.
 * When clicked, most of these commands resolve the BMS, TaskManager and current CommunicationLink,
 * stop polling on a worker task, enqueue one SendPack and resume polling. Several handlers read
 * bms.SystemCfgs by index, and those indices match the order in which packs are added to the
 * returned collection.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RC_V12 : RS232Protocal
    {
        #region --override--
        //重写初始化命令
        /// <summary>
        /// 温度行：告警恢复应答 0xE9 给 [0]~[3] 的名字为 tempoure_inver_up_alarm、tempoure_invert_up_dischgalarm、
        /// tempoure_inver_low_alarm、tempoure_invert_low_dischgalarm（充电、放电的上下限）；0xE1 为 battakunderheatalarm（欠温），
        /// 0xE7 的两组均为 …hightemp（高温）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The three tuples pair a title from GroupTitle with a flag that is true only for the
            // 0xE1 group. The two 0xE7 entries differ only in the index passed to GroupTitle: 2
            // first, then 1.
            return ChargeDischargeTemperatureRows(true, (GroupTitle(0xE1, 0, "UTP"), true), (GroupTitle(0xE7, 2, "OTP"), false),
                (GroupTitle(0xE7, 1, "OTP"), false));
        }

        /// <summary>
        /// 参数页：0xD9 的第四个值（BmsCfgs[0] 的 3 项）、0xE5 的值（[2] 的 6 项），其余同 TALREBEX_232_RC_V11（[4]~[9]）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The calls run inside out: the base packs are built first, then the 0xD9 rows are
            // added to group 0, then the 0xE5 rows to group 2. Only after both additions does
            // WithRCGroups receive the collection, together with true.
            return WithRCGroups(AddBmsRows(AddBmsRows(base.GenSettingPack(), 0, FrameRows("ParaConfig_ChargeCurrent", 0xD9, 4, 1)), 2,
                FrameRows("ParaConfig_DisChargeCurrent", 0xE5, 1, 1)), true);
        }

        /// <summary>
        /// 写帧按 AnalyseData 解析应答的布局与位置：0xD0~0xD6 在保护延时前另有告警延时，0xD4、0xD6 在两延时之间再带
        /// BmsCfgs[6] 的 10、11 项；0xD8、0xDA 的电流组后另有 [0]、[2] 的 3 项延时；0xE2 为 BmsCfgs[2] 的 4、5 项，0xE4 为 6 项。
        /// </summary>
        public override SendPack SetSingleOverChargeParameters(BMS bms) { return GenSendPack(0xD0, bms.Adr, RCVoltageGroup(bms.FormCfg1[0])); }
        /// <summary>
        /// Like 0xD0, this passes no current, so RCVoltageGroup only inserts the warning-delay byte
        /// after the first seven bytes. The row used is FormCfg1[1].
        /// </summary>
        public override SendPack SetSingleOverDisChargeParameters(BMS bms) { return GenSendPack(0xD2, bms.Adr, RCVoltageGroup(bms.FormCfg1[1])); }
        /// <summary>
        /// FormCfg1 rows go 0, 1, 2, 3 to 0xD0, 0xD2, 0xD4, 0xD6, while the method names run
        /// charge, discharge, discharge, charge. The row index, not the name, picks the data. The
        /// extra current from Configs[10] is multiplied by 1000 in RCVoltageGroup, so 2.5 is sent
        /// as 2500.
        /// </summary>
        public override SendPack SetTotalOverDisChargeParameters(BMS bms) { return GenSendPack(0xD4, bms.Adr, RCVoltageGroup(bms.FormCfg1[2], bms.BmsCfgs[6].Configs[10].DoubleValue)); }
        /// <summary>
        /// Same layout as 0xD4, but it reads FormCfg1[3] and takes its current from
        /// BmsCfgs[6].Configs[11].
        /// </summary>
        public override SendPack SetTotalOverChargeParameters(BMS bms) { return GenSendPack(0xD6, bms.Adr, RCVoltageGroup(bms.FormCfg1[3], bms.BmsCfgs[6].Configs[11].DoubleValue)); }
        /// <summary>
        /// The group from CurrentGroup gets one trailing byte: BmsCfgs[0].Configs[3] divided by 100
        /// and cast to byte, which drops any fraction. So 1500 and 1550 both become 15. The byte
        /// holds at most 255, which corresponds to 25500 before scaling.
        /// </summary>
        public override SendPack SetChargeOverCurrentParameters(BMS bms) { return GenSendPack(0xD8, bms.Adr, CurrentGroup(bms.BmsCfgs[0], 1).Concat(new[] { (byte)(bms.BmsCfgs[0].Configs[3].DoubleValue / 100) }).ToArray()); }
        /// <summary>
        /// Same trailing byte as 0xD8, but taken from BmsCfgs[2].Configs[3]. CurrentGroup receives
        /// -1 here where the charge frame passes 1.
        /// </summary>
        public override SendPack SetDisChargeOverCurrent1Parameters(BMS bms) { return GenSendPack(0xDA, bms.Adr, CurrentGroup(bms.BmsCfgs[2], -1).Concat(new[] { (byte)(bms.BmsCfgs[2].Configs[3].DoubleValue / 100) }).ToArray()); }
        public override SendPack SetDisChargeOverCurrent2Parameters(BMS bms)
        {
            var configs = bms.BmsCfgs[2].Configs;
            // Configs[4] is negated before Int2ByteArray, so an entry of 150 goes out as -150.
            // Configs[5] is divided by 25 into one byte, so 500 and 510 both become 20.
            return GenSendPack(0xE2, bms.Adr, GlobalMaster.Int2ByteArray(-configs[4].DoubleValue).Concat(new[] { (byte)(configs[5].DoubleValue / 25) }).ToArray());
        }
        /// <summary>
        /// The whole payload is one byte: Configs[6] of BmsCfgs[2] divided by 25. A value of 250 is
        /// sent as 10, and anything under 25 is sent as 0.
        /// </summary>
        public override SendPack SetShortCircuitDelayParameters(BMS bms) { return GenSendPack(0xE4, bms.Adr, (byte)(bms.BmsCfgs[2].Configs[6].DoubleValue / 25)); }

        /// <summary>
        /// base 的电压组（使能、告警、保护、恢复、保护延时），保护延时前插入告警延时（除以 100 一字节）与 current（乘 1000 两字节）。
        /// </summary>
        private static byte[] RCVoltageGroup(BMSFormConfig1 cfg, params double[] current)
        {
            // VoltageGroup builds the base layout once. Its first seven bytes form the head, and
            // everything from byte seven onward is appended after the inserted fields.
            byte[] group = VoltageGroup(cfg);
            // With no currents (0xD0, 0xD2), SelectMany yields nothing, so the result is exactly
            // one byte longer than the base group. Each current adds its Int2ByteArray bytes.
            // Example: a warning delay of 3000 becomes byte 30, a current of 1.2 follows as 1200,
            // and then the base tail.
            return group.Take(7).Concat(new[] { (byte)(Number(cfg.WarnningDelayValue) / 100) }).Concat(current.SelectMany(value => GlobalMaster.Int2ByteArray(value * 1000)))
                .Concat(group.Skip(7)).ToArray();
        }

        /// <summary>
        /// Builds the system-settings page as an ordered list of packs. Building the page sends
        /// nothing; frames go out only when a command bound here is executed.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Handlers below read bms.SystemCfgs[1], [6], [8], [9], [10], [11] and [12]. These
            // match the positions of the current, cycle-count, module-info, cloud-SN,
            // Bluetooth-name, SSID and network packs in this list. Inserting or moving a pack
            // shifts those positions.
            ObservableCollection<SystemSettingPack> template = new ObservableCollection<SystemSettingPack>();


            #region --电压校准--
            SystemSettingPack _1st = new SystemSettingPack(this.BmsInstance);
            _1st.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig _11st = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0.0, this.BmsInstance);
            _11st.IsTextBox = true;
            _11st.CanCalibration = true;
            // The services are resolved inside the command, so the CommunicationLink is chosen by
            // ConfigManager.SelectedProtocolName at click time, not when the page was built. When
            // bms.IsConnect is false, the click does nothing and shows no message.
            _11st.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // StopPolling(true) runs on the worker, so any wait inside it stays off
                        // the UI thread. When it returns false, the handler leaves without sending
                        // and without calling ContinuePolling.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationReferenceVoltage(bms);
                        // The pack is only queued. ContinuePolling is called right after, and this
                        // code does not wait for a reply.
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }


            });
            _1st.Configs.Add(_11st);


            SystemConfig _12st = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, this.BmsInstance);
            _12st.IsTextBox = true;
            _12st.CanCalibration = true;
            _12st.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Same flow as the base-voltage button, but it sends the total-voltage
                        // calibration frame.
                        var pack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }


            });
            _1st.Configs.Add(_12st);

            template.Add(_1st);
            #endregion


            #region --电流校准--
            // In this pack the charge row is Configs[0], zero current is [1] and discharge is [2].
            // The Reset handlers below write to SystemCfgs[1] at those same positions.
            SystemSettingPack _2st = new SystemSettingPack(this.BmsInstance);
            _2st.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig _21st = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, this.BmsInstance);
            _21st.CanCalibration = true;
            _21st.IsTextBox = true;
            _21st.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // CalibrationChargingCurrent receives the whole BMS. The Reset handler
                        // below calls it again after putting zero into this row.
                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _21st.CanReset = true;
            // Reset has no frame of its own. It writes 0 into SystemCfgs[1].Configs[0], the charge
            // row of this pack, and then sends the same charge calibration frame.
            _21st.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //电流归零
                        bms.SystemCfgs[1].Configs[0].SetValue = 0.0;
                        // The frame is built after the zero is stored, so it carries 0 rather than
                        // whatever value was typed in.
                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _2st.Configs.Add(_21st);

            SystemConfig _22st = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, this.BmsInstance);
            _22st.IsTextBox = true;
            _22st.CanCalibration = true;
            _22st.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The zero-current row uses its own link method, CurrentZeroCalibration,
                        // and has no Reset.
                        var pack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
);
            _2st.Configs.Add(_22st);

            SystemConfig _23st = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, this.BmsInstance);
            _23st.CanCalibration = true;
            _23st.IsTextBox = true;
            _23st.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Discharge calibration uses CalibrationDisChargingCurrent. Its Reset
                        // below zeroes Configs[2] of this pack before sending.
                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _23st.CanReset = true;
            // Works like the charge Reset, but writes SystemCfgs[1].Configs[2], the discharge row,
            // and sends the discharge calibration frame.
            _23st.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        //电流归零
                        bms.SystemCfgs[1].Configs[2].SetValue = 0.0;
                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _2st.Configs.Add(_23st);

            template.Add(_2st);
            #endregion


            #region --设定BMS数量--
            // This pack sits at index 2 and has a single text row. Its Write sends
            // SetNumberOfBattery with the whole BMS.
            SystemSettingPack _4st = new SystemSettingPack(this.BmsInstance);
            _4st.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var _41st = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0d, this.BmsInstance);
            _41st.IsTextBox = true;
            _41st.CanWrite = true;
            _41st.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _4st.Configs.Add(_41st);

            template.Add(_4st);
            #endregion

            #region --电流限制详细参数--
            // This pack mixes two kinds of rows. The start-up current row is tied to BmsInstance
            // and uses the link; the limit-gear row is keyed by the string "0x99_0809" and sends a
            // control command built by this class.
            SystemSettingPack _3rd = new SystemSettingPack(BmsInstance);
            _3rd.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            var _32nd = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0d, BmsInstance);
            _32nd.SetItemSource(1, 1, 350);
            _32nd.CanWrite = true;
            _32nd.IsTextBox = true;
            _32nd.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Write passes the whole BMS, while the Read below passes only
                        // bms.SelectPack to ReadCurrentLimitParameters.
                        var pack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _32nd.CanRead = true;
            _32nd.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _3rd.Configs.Add(_32nd);

            // This constructor takes a key and a localized title instead of BmsInstance. The Write
            // below uses the same key string to find this row again.
            SystemConfig _34rd = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey(new string[] { "SysConfig_LimitGear" }), 0d);
            _34rd.SetItemSource(5, 1, 100);
            _34rd.IsCheckBox = true;
            _34rd.CanWrite = true;
            _34rd.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The connection is checked before the worker starts, unlike in the other
                // handlers. The effect is the same: nothing happens when disconnected.
                if (!bms.IsConnect)
                {
                    return;
                }
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {

                    if (!taskManager.StopPolling(true))
                    {
                        return;
                    }

                    // The check-box state chooses the command: BValue true sends OpenCurrentLimit,
                    // false sends DisableCurrentLimit, both for the selected pack. The key passed
                    // to GetSystemConfig has to equal the constructor's key for the lookup to
                    // reach this row.
                    var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.OpenCurrentLimit : ControlCategory.DisableCurrentLimit, bms.SelectPack);
                    taskManager.Transfer_Enqueue(pack);

                    taskManager.ContinuePolling(true);
                });
            });
            _34rd.CanRead = true;
            _34rd.Read = new RelayCommand(() =>
            {
                // Read sends no frame and leaves polling alone. When connected, it only sets
                // DefaultStatus to true on a worker task.
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() => DefaultStatus = true);
                }
            }
            );
            _3rd.Configs.Add(_34rd);


            template.Add(_3rd);
            #endregion

            #region --间歇充电设置--
            SystemSettingPack special9 = new SystemSettingPack(BmsInstance);
            special9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // A combo-box row for the intermittent-charge limit. Its Write sends
            // SetCapacityReleasePercentage with the whole BMS.
            var special91 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0d, BmsInstance);
            special91.IsComboBox = true;
            special91.SetItemSource(75, 1, 96);
            special91.CanWrite = true;
            special91.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            special9.Configs.Add(special91);


            template.Add(special9);
            #endregion


            #region --电量信息--
            SystemSettingPack _9_9 = new SystemSettingPack(this.BmsInstance);
            _9_9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var _9_91 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0d, this.BmsInstance); //PACK剩余容量
            _9_91.IsTextBox = true;
            _9_9.Configs.Add(_9_91);
            var _2ndAA = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0d, this.BmsInstance);
            _2ndAA.IsTextBox = true;
            _9_9.Configs.Add(_2ndAA);
            var szcdsc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0d, this.BmsInstance);
            szcdsc.IsTextBox = true;
            _9_9.Configs.Add(szcdsc);
            // Read and Write belong to the pack, not its rows, so one button pair covers
            // remaining, full and design capacity together. Write sends the whole BMS; Read sends
            // only the selected pack number.
            _9_9.HasRead = true;
            _9_9.HasWrite = true;
            _9_9.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _9_9.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // GetPACKCapacityInfo receives only bms.SelectPack, like the other reads
                        // on this page.
                        var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );


            template.Add(_9_9);
            #endregion

            #region --循环次数--
            SystemSettingPack _991 = new SystemSettingPack(this.BmsInstance);
            _991.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var _9_911 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0d, this.BmsInstance);
            _9_911.SetItemSource(0, 1, 65535);
            _9_911.IsTextBox = true;
            _9_911.CanWrite = true;
            _9_911.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The guard accepts 0 through 65534: 65534 passes, while 65535 and -1 return at
                // once. It runs before the connection check and shows no message either way.
                if (!(bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0))
                {
                    return;
                }
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _991.Configs.Add(_9_911);
            template.Add(_991);
            #endregion

            #region --产品SN码写入--

            // This pack holds two text rows. Each has its own Write: SetBMSProductInformation and
            // SetPACKProductInformation, both given the whole BMS.
            SystemSettingPack _10_9 = new SystemSettingPack(this.BmsInstance);
            _10_9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig _10_91 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0d, this.BmsInstance);
            _10_91.IsText = true;
            _10_91.IsTextBox = true;
            _10_91.CanWrite = true;
            _10_91.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _10_9.Configs.Add(_10_91);
            SystemConfig _10_92 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0d, this.BmsInstance);
            _10_92.IsText = true;
            _10_92.IsTextBox = true;
            _10_92.CanWrite = true;
            _10_92.CanWrite = true;
            _10_92.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            _10_9.Configs.Add(_10_92);

            template.Add(_10_9);

            #endregion

            BootStrapper.Resolve<ConfigManager>();

            #region --B35模组信息--

            SystemSettingPack sp_B35 = new SystemSettingPack(this.BmsInstance);
            // This pack and the four after it are flagged IsHide but still added, which keeps
            // their SystemCfgs positions at 8 through 12.
            sp_B35.IsHide = true;
            sp_B35.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            // Configs[0] is the module status row. The Write below stores Configs[1] through [6]
            // (MAC, firmware, license, rssi, ssid, password) in that column order.
            SystemConfig sc_b35A = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0d, this.BmsInstance);
            sc_b35A.IsText = true;
            sc_b35A.IsTextBox = true;
            sp_B35.Configs.Add(sc_b35A);

            SystemConfig sc_readinfo_4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0d, this.BmsInstance);
            sc_readinfo_4.IsText = true;
            sc_readinfo_4.IsTextBox = true;
            sp_B35.Configs.Add(sc_readinfo_4);

            SystemConfig sc_readinfo_5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0d, this.BmsInstance);
            sc_readinfo_5.IsText = true;
            sc_readinfo_5.IsTextBox = true;
            sp_B35.Configs.Add(sc_readinfo_5);

            SystemConfig sc_readinfo_6 = new SystemConfig("license", 0d, this.BmsInstance);
            sc_readinfo_6.IsText = true;
            sc_readinfo_6.IsTextBox = true;
            sp_B35.Configs.Add(sc_readinfo_6);

            SystemConfig sc_readinfo_7 = new SystemConfig("rssi", 0d, this.BmsInstance);
            sc_readinfo_7.IsText = true;
            sc_readinfo_7.IsTextBox = true;
            sp_B35.Configs.Add(sc_readinfo_7);

            SystemConfig sc_readinfo_8 = new SystemConfig("ssid", 0d, this.BmsInstance);
            sc_readinfo_8.IsText = true;
            sc_readinfo_8.IsTextBox = true;
            sp_B35.Configs.Add(sc_readinfo_8);

            SystemConfig sc_readinfo_9 = new SystemConfig("password", 0d, this.BmsInstance);
            sc_readinfo_9.IsText = true;
            sc_readinfo_9.IsTextBox = true;
            sp_B35.Configs.Add(sc_readinfo_9);

            sp_B35.HasRead = true;
            sp_B35.HasWrite = true;

            // Read goes through the link with GetSpecialPara for the selected pack. Write, by
            // contrast, never talks to the device.
            sp_B35.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            // Write runs on the calling thread and does not stop polling or check the connection.
            // It creates ModelTestInfoTable if it is absent, then inserts one row with the current
            // module values. Those values come from this.BmsInstance, not from a resolved BMS.
            sp_B35.Write = new RelayCommand(() =>
            {
                StringBuilder sql1 = new StringBuilder();
                sql1.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sql1.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sql1.AppendLine("`date_time` DATE NOT NULL,");
                sql1.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sql1.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sql1.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sql1.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sql1.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sql1.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sql1.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(sql1.ToString());

                // Null becomes an empty string, which satisfies the NOT NULL columns. Each single
                // quote is doubled, so ab'c is written as ab''c and stays inside its literal.
                Func<string, string> quote = value => (value ?? string.Empty).Replace("'", "''");
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time, written as sortable yyyy-MM-dd HH:mm:ss text inside
                // quotes.
                sql.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                sql.AppendLine("'" + quote(this.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sql.AppendLine("'" + quote(this.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sql.AppendLine("'" + quote(this.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sql.AppendLine("'" + quote(this.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sql.AppendLine("'" + quote(this.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sql.AppendLine("'" + quote(this.BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sql.AppendLine(");");
                // A count above zero is treated as success. Zero or a negative count shows the
                // Fault notice; both notices use the WriteParameter title.
                if (SQLiteHelper.ExecuteNonQuery(sql.ToString()) > 0)
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                }
            }
            );
            template.Add(sp_B35);


            #region --设置云平台SN码--

            // This pack holds one text row for the cloud-platform serial. Read calls GetCloudKey
            // with the selected pack; Write calls SetCloudKey with the whole BMS.
            SystemSettingPack specialPara = new SystemSettingPack(this.BmsInstance);
            specialPara.IsHide = true;
            specialPara.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig sc_19 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0d, this.BmsInstance);
            sc_19.IsText = true;
            sc_19.IsTextBox = true;
            specialPara.Configs.Add(sc_19);
            specialPara.HasRead = true;
            specialPara.Read = new RelayCommand(() =>
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {

                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        var pack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            specialPara.HasWrite = true;
            specialPara.Write = new RelayCommand(() =>
            {

                BMS bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Up to 13 characters are accepted; 14 or more shows LengthErr and
                        // returns. The check comes before StopPolling, so a rejected value never
                        // pauses polling. The notice goes through DispatcherHelper because this
                        // code runs on a worker.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }
                            ));
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // SetCloudKey receives the whole BMS, the same object whose
                            // SystemCfgs[9].Configs[0] text was just length-checked.
                            var pack = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }
            );
            template.Add(specialPara);
            #endregion

            #region --设置蓝牙名称--
            SystemSettingPack special4 = new SystemSettingPack(this.BmsInstance);
            special4.IsHide = true;
            special4.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig sc_20 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0d, this.BmsInstance);
            sc_20.IsText = true;
            sc_20.IsTextBox = true;
            special4.Configs.Add(sc_20);

            SystemConfig sc_21 = new SystemConfig("rssi", 0d, this.BmsInstance);
            sc_21.IsText = true;
            sc_21.IsTextBox = true;
            special4.Configs.Add(sc_21);

            special4.HasRead = true;
            // Although bound to Read, this handler sends a frame carrying the Bluetooth name typed
            // into SystemCfgs[10].Configs[0]. A null or empty name shows a PleaseInput notice and
            // returns before polling stops.
            special4.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }
                            ));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var pack = new SendPack();
                        byte cmd = 103;
                        var str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is a length byte followed by the ASCII bytes: "AB" becomes
                        // [2, 0x41, 0x42]. Encoding.ASCII turns each non-ASCII character into a
                        // single '?', so the byte count still equals the string length, and
                        // Array.Copy starts at index 1 to leave data[0] for the length.
                        byte[] data = new byte[str.Length + 1];
                        data[0] = (byte)str.Length;
                        byte[] strbyte = Encoding.ASCII.GetBytes(str);
                        Array.Copy(strbyte, 0, data, 1, strbyte.Length);
                        // GenB35CMD wraps the payload with code 3844 for this pack; the SSID pack
                        // uses 3845 and network connect uses 3843. GenCommand then frames the
                        // result with the BMS address under command 103.
                        var cmdbyte = GenB35CMD(data, 3844);
                        var command = GenCommand(cmdbyte, bms.Adr, cmd);
                        pack.Command = command;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        // Polling stays stopped for three seconds after the enqueue, then
                        // ContinuePolling runs. The sleep is on the worker, so the UI thread is
                        // not blocked.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            template.Add(special4);

            #endregion

            #region --设置SSID--
            SystemSettingPack special5 = new SystemSettingPack(this.BmsInstance);
            special5.IsHide = true;
            special5.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig sc_22 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0d, this.BmsInstance);
            sc_22.IsText = true;
            sc_22.IsTextBox = true;
            special5.Configs.Add(sc_22);

            SystemConfig sc_23 = new SystemConfig("rssi", 0d, this.BmsInstance);
            sc_23.IsText = true;
            sc_23.IsTextBox = true;
            special5.Configs.Add(sc_23);

            special5.HasRead = true;
            // Builds the same kind of frame as the Bluetooth-name pack, but from
            // SystemCfgs[11].Configs[0] and with code 3845.
            special5.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }
                            ));
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var pack = new SendPack();
                        byte cmd = 103;
                        var str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] data = new byte[str.Length + 1];
                        data[0] = (byte)str.Length;
                        byte[] strbyte = Encoding.ASCII.GetBytes(str);
                        Array.Copy(strbyte, 0, data, 1, strbyte.Length);
                        var cmdbyte = GenB35CMD(data, 3845);
                        var command = GenCommand(cmdbyte, bms.Adr, cmd);
                        pack.Command = command;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            template.Add(special5);
            #endregion

            #region --连接网络--
            SystemSettingPack special7 = new SystemSettingPack(this.BmsInstance);
            special7.IsHide = true;
            special7.Title = "Connect Network";
            SystemConfig sc_26 = new SystemConfig("ssid", 0d, this.BmsInstance);
            sc_26.IsText = true;
            sc_26.IsTextBox = true;
            special7.Configs.Add(sc_26);
            SystemConfig sc_27 = new SystemConfig("password", 0d, this.BmsInstance);
            sc_27.IsText = true;
            sc_27.IsTextBox = true;
            special7.Configs.Add(sc_27);

            special7.HasConnect = true;
            // Connect needs both ssid and password. Each empty field shows its own notice and
            // returns before polling stops.
            special7.Connect = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }
                            ));
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            }
                            ));
                            return;
                        }

                        if (!taskManager.StopPolling(true)) return;
                        var pack = new SendPack();
                        byte cmd = 103;
                        var dataStr_ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        var dataStr_password = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The payload is two length-prefixed strings back to back. Ssid "ab" and
                        // password "xyz" give 2 + 3 + 2 = 7 bytes: [2, 'a', 'b', 3, 'x', 'y',
                        // 'z'].
                        byte[] data = new byte[(dataStr_ssid.Length
                                                + dataStr_password.Length) + 2];
                        data[0] = (byte)dataStr_ssid.Length;
                        byte[] ssid_byte = Encoding.ASCII.GetBytes(dataStr_ssid);
                        Array.Copy(ssid_byte, 0, data, 1, ssid_byte.Length);

                        // The password length byte sits right after the ssid bytes, at ssid.Length
                        // + 1 (3 in the example). The password text starts one byte later (4).
                        data[dataStr_ssid.Length + 1] = (byte)dataStr_password.Length;
                        byte[] password_byte = Encoding.ASCII.GetBytes(dataStr_password);
                        Array.Copy(password_byte, 0, data, dataStr_ssid.Length + 2, password_byte.Length);

                        var cmdbyte = GenB35CMD(data, 3843);
                        var command = GenCommand(cmdbyte, bms.Adr, cmd);
                        pack.Command = command;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        // Same three-second hold on the worker as the Bluetooth-name and SSID
                        // frames before polling resumes.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            }
            );
            template.Add(special7);

            #endregion

            #endregion
            // The packs are returned in the order they were added, and that order defines the
            // SystemCfgs positions the handlers above rely on.
            return template;
        }


        #endregion
    }
}
