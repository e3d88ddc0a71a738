/*
 * Builds the system-settings page for the BS-PACE-232-BP V13 protocol as nine SystemSettingPack
 * groups. Each group holds SystemConfig items whose Read, Write, Calibration or Reset
 * RelayCommands send frames to the battery. Most commands resolve the BMS, TaskManager and
 * CommunicationLink when clicked, then on a background task stop polling, enqueue one frame from
 * the link and resume polling. The limit-gear item builds its frame with ControlCommand, and the
 * comm-lock group sends C_0xFFH codes through GlobalMaster.CheckConnect2TransferEnqueue. Some
 * handlers reach items by position in bms.SystemCfgs, so the order in which packs and configs are
 * added here matters.
 */
using Autofac;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Panuon.UI.Silver;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using UnitsNet.Units;
using static LorlaTec.Model.Setting.SystemConfig;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// BS-PACE-232-BP协议对象 V13
    /// </summary>
    public partial class BS_PACE_232_BP_V13 : RS232Protocal
    {
        /// <summary>
        /// 温度行：AnalyseData 的注释：0xDD 为电池高温、电池低温警告，0xDF 为温度充电启动、停止警告，0xE1 为电池低温放电警告，0xE7 的第一组为环境温度充电警告；未给高低的行检查同
        /// base。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // TemperatureRows gets seven (title, flag) pairs in this order. Only the first and
            // last pairs carry false. The sixth title comes from GroupTitle(0xE7, 2) rather than
            // from text keys.
            return TemperatureRows((Text("Cell", "OTP"), false), (Text("Charge", "Start", "Temperature"), true), (Text("Cell", "UTP"), true),
                (Text("Charge", "Stop", "Temperature"), true), (Text("DSGUT"), true), (GroupTitle(0xE7, 2), true),
                (Text("ENVTemperatureHeader", "Charge"), false));
        }

        /// <summary>
        /// Returns a new collection on each call. Packs are appended in this order: voltage,
        /// current, BMS number, start-up current, intermittent charge, capacity, cycle count,
        /// product info, comm lock. Handlers below that index bms.SystemCfgs by position assume
        /// this order: index 1 is the current pack and index 6 is the cycle pack.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Packs are added in sequence, so a pack's index in this collection is fixed by where
            // its Add call sits.
            ObservableCollection<SystemSettingPack> Packs = new ObservableCollection<SystemSettingPack>();
            SystemSettingPack pack1 = new SystemSettingPack(BmsInstance);
            pack1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            //基准电压
            var baseConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance); //V
            baseConfig.IsTextBox = true;
            baseConfig.CanCalibration = true;
            // Calibration sends the base-voltage calibration frame. The value it carries is built
            // by link.CalibrationReferenceVoltage from the bms object, not from this closure.
            baseConfig.Calibration = new RelayCommand(() =>
            {
                // Services are resolved when the button is clicked, not when the page is built.
                // The link is looked up by the protocol name selected at that moment.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // The CommunicationLink is keyed by ConfigManager.SelectedProtocolName, so each
                // click uses whichever protocol is selected at the time.
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                // When the BMS is not connected, the click does nothing and gives no feedback.
                if (bms.IsConnect)
                {
                    // The send runs on a thread-pool task so the stop-polling wait does not run on
                    // the thread that invoked the command.
                    Task.Factory.StartNew(() =>
                    {
                        // The calibration frame is sent only if polling stops. On a false result
                        // the task returns without enqueuing anything and without calling
                        // ContinuePolling.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        // Polling resumes right after the frame is queued. It does not wait for a
                        // reply, so the reply is handled wherever the TaskManager routes
                        // responses.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack1.Configs.Add(baseConfig);
            //总电压校准
            var totalConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance); //V
            totalConfig.IsTextBox = true;
            totalConfig.CanCalibration = true;
            // Same stop, enqueue, resume sequence as the base-voltage item, but the frame comes
            // from link.CalibrationTotalVoltage.
            totalConfig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack1.Configs.Add(totalConfig);
            Packs.Add(pack1);        //电压


            SystemSettingPack pack2 = new SystemSettingPack(BmsInstance);
            pack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            //充电电流校准
            var chargeConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance); //A
            chargeConfig.CanCalibration = true;
            chargeConfig.IsTextBox = true;
            // Charge-current calibration. This is the first config of the second pack, which is
            // the slot the Reset handler below writes to.
            chargeConfig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            chargeConfig.CanReset = true;
            // Reset reuses the charge calibration frame after forcing the set value to zero, so
            // the BMS receives a calibration with 0 as its value.
            chargeConfig.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // SystemCfgs[1].Configs[0] matches chargeConfig's position: second pack
                        // added, first config in it. Moving packs or configs here changes which
                        // item gets zeroed.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(chargeConfig);

            //零点电流校准
            var zeroConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zeroConfig.IsTextBox = true;
            //自动校正0点
            zeroConfig.CanCalibration = true;
            // Zero-point calibration only builds link.CurrentZeroCalibration(bms). It has no Reset
            // command, unlike the charge and discharge items.
            zeroConfig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(zeroConfig);
            //放电电流校准
            var disChargeConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance); //A
            disChargeConfig.CanCalibration = true;
            disChargeConfig.IsTextBox = true;
            // Discharge-current calibration sits third in the current pack, after the charge and
            // zero items. The Reset below relies on that position.
            disChargeConfig.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            disChargeConfig.CanReset = true;
            // Reset works like the charge reset: it zeroes the stored set value, then sends the
            // discharge calibration frame built from it.
            disChargeConfig.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // Configs[2] is the third item of pack index 1, which is disChargeConfig
                        // as added above. Inserting a config before it shifts this target.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack2.Configs.Add(disChargeConfig);
            Packs.Add(pack2);        //电流的参数

            // A one-item group for the battery count. Write sends link.SetNumberOfBattery(bms);
            // there is no Read command.
            SystemSettingPack bmsNumConfig = new SystemSettingPack(BmsInstance);
            bmsNumConfig.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var batteryNumConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance); //个

            batteryNumConfig.IsTextBox = true;
            batteryNumConfig.CanWrite = true;
            // Write builds the frame from the bms object through link.SetNumberOfBattery. The
            // stop-polling guard works as in the calibration items.
            batteryNumConfig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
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
            });
            bmsNumConfig.Configs.Add(batteryNumConfig);
            Packs.Add(bmsNumConfig);
            

            //启动电流设置项
            SystemSettingPack pack3 = new SystemSettingPack(BmsInstance);
            pack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");


            var startUpCurrentConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance); //A
            // The value range is set through SetItemSource before the command flags. The item is
            // still shown as a text box.
            startUpCurrentConfig.SetItemSource(1, 1, 230); //设置值范围
            startUpCurrentConfig.CanWrite = true;
            startUpCurrentConfig.IsTextBox = true;
            startUpCurrentConfig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCurrentConfig.CanRead = true;
            // Reading passes bms.SelectPack rather than the whole bms, so the request is built for
            // the selected pack only.
            startUpCurrentConfig.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // The request frame is only queued here; the value shown is filled in
                        // wherever the reply is parsed.
                        var pack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack3.Configs.Add(startUpCurrentConfig);


            // Unlike the other items, this config is built with a lookup key first and a
            // GlobalMaster resource title. The Write handler reads it back through that same key.
            var 限流档 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            限流档.SetItemSource(5, 1, 100); //设置值范围
            限流档.IsCheckBox = true;
            限流档.CanWrite = true;
            // This handler resolves only BMS and TaskManager. It builds its frame with this
            // protocol's ControlCommand instead of a CommunicationLink method.
            限流档.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The checkbox state is read back through GlobalMaster.GetSystemConfig
                        // with the same key, not from the local 限流档 variable. If BValue is true,
                        // 打开限流指令 is sent; otherwise 关闭限流指令 is sent.
                        ControlCategory controlCategory = GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.打开限流指令 : ControlCategory.关闭限流指令;
                        // The control frame targets bms.SelectPack, the same selection the read
                        // handlers use.
                        var pack = ControlCommand(controlCategory , bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            限流档.CanRead = true;
            // Read sends no frame itself. When connected, it only sets DefaultStatus to true on a
            // background task, and does not stop polling.
            限流档.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });

            pack3.Configs.Add(限流档);

            Packs.Add(pack3); //起动电流设置


            //充放电状态设置
            SystemSettingPack pack4 = new SystemSettingPack(BmsInstance);
            pack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            // A combo box for the intermittent-charge limit; its choices come from
            // SetItemSource(75, 1, 96).
            var intermittentCRConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance); //%
            intermittentCRConfig.IsComboBox = true;
            intermittentCRConfig.SetItemSource(75, 1, 96);
            intermittentCRConfig.CanWrite = true;
            // Write sends link.SetCapacityReleasePercentage(bms) using the same guarded stop,
            // enqueue, resume sequence.
            intermittentCRConfig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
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
            });
            pack4.Configs.Add(intermittentCRConfig);
            Packs.Add(pack4);  //充放电状态设置


            // The capacity group has three text boxes (remaining, full, design) with no commands
            // of their own. Reading and writing happen once for the whole pack through the
            // pack-level Read and Write.
            SystemSettingPack pack5 = new SystemSettingPack(BmsInstance);
            pack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var electricityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance); // AH
            electricityConfig.IsTextBox = true;
            pack5.Configs.Add(electricityConfig);

            var FullCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance); // AH
            FullCapacityConfig.IsTextBox = true;
            pack5.Configs.Add(FullCapacityConfig);

            var DesignCapacityConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance); // AH
            DesignCapacityConfig.IsTextBox = true;
            pack5.Configs.Add(DesignCapacityConfig);

            pack5.HasRead = true;
            pack5.HasWrite = true;
            // A single SetPACKCapacityInfo frame built from bms covers all three capacity values
            // at once.
            pack5.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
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
            });

            // Read asks for the capacity info of bms.SelectPack only. Like the other reads, it
            // queues the request and resumes polling without waiting for the answer.
            pack5.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            Packs.Add(pack5);  //容量信息


            SystemSettingPack pack6 = new SystemSettingPack(BmsInstance);
            pack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            // The cycle-count item lives in the seventh pack added, which is index 6 in
            // SystemCfgs. The Write guard below indexes exactly that slot.
            var setCircleConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance); //次
            setCircleConfig.SetItemSource(0, 1, 65535); //设置值范围
            setCircleConfig.IsTextBox = true;
            setCircleConfig.CanWrite = true;
            setCircleConfig.Write = new RelayCommand(() =>
            {
                // The set value must be at least 0 and below 65535 before anything happens. For
                // example, 65534 is sent, while 65535 or a negative value skips the whole handler
                // silently, even when connected.
                if (BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue < 65535 && BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }
                            // link.SetNumberOfCharges builds the frame from the bms object; the
                            // checked value is not passed in directly.
                            var pack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            pack6.Configs.Add(setCircleConfig);
            Packs.Add(pack6);  //循环


            // Product info has two writable text items, one for the BMS and one for the pack.
            // Neither has a Read command.
            SystemSettingPack pack7 = new SystemSettingPack(BmsInstance);
            pack7.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            var productInfoBMSConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            productInfoBMSConfig.IsText = true;
            productInfoBMSConfig.IsTextBox = true;
            productInfoBMSConfig.CanWrite = true;
            // Write sends the BMS product information built by link.SetBMSProductInformation(bms)
            // under the usual polling guard.
            productInfoBMSConfig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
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
            });
            pack7.Configs.Add(productInfoBMSConfig);

            var productInfoPACKConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            productInfoPACKConfig.IsText = true;
            productInfoPACKConfig.IsTextBox = true;
            productInfoPACKConfig.CanWrite = true;
            productInfoPACKConfig.CanWrite = true;
            // Pack product information goes out through link.SetPACKProductInformation(bms) with
            // the same stop, enqueue, resume steps.
            productInfoPACKConfig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager protocolConfig = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(protocolConfig.SelectedProtocolName);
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
            });
            pack7.Configs.Add(productInfoPACKConfig);

            Packs.Add(pack7);


            var Commlock = new SystemSettingPack( BmsInstance);


            // The comm-lock pack and its items use GlobalMaster resources and keyed SystemConfig
            // constructors. Their commands go through GlobalMaster.CheckConnect2TransferEnqueue,
            // not through TaskManager directly.
            Commlock = new SystemSettingPack(BmsInstance);
            Commlock.Title = GlobalMaster.GetStringResourceByKey("Commlock");
            var CommlockThreshold = new SystemConfig("CommlockThreshold", GlobalMaster.GetStringResourceByKey("Threshold"), 0);
            CommlockThreshold.IsTextBox = true;

            CommlockThreshold.CanRead = true;
            // Reading the threshold sends code 0xEF. The protect-status and enabled-status reads
            // below send the same code, so one request answers all three fields.
            CommlockThreshold.Read = new RelayCommand(() =>
            {
                // C_0xFFH wraps the code byte into a frame. CheckConnect2TransferEnqueue performs
                // the connection check and queuing that the other items do by hand, without
                // StopPolling here.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF));
            });
            CommlockThreshold.CanWrite = true;
            // Writing the threshold sends code 0xEE. The threshold value itself is not passed in
            // this call.
            CommlockThreshold.Write = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEE));
            });

            Commlock.Configs.Add(CommlockThreshold);
            
            
            // A read-only text item (IsText). It has no Write command and is refreshed by the
            // shared 0xEF read.
            var CommlockProtectStatus = new SystemConfig("CommlockProtectStatus", GlobalMaster.GetStringResourceByKey("Protect", "Status"), 0);
            CommlockProtectStatus.IsTextBox = true;
            CommlockProtectStatus.IsText = true;

            CommlockProtectStatus.CanRead = true;
            CommlockProtectStatus.Read = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF));
            });

            Commlock.Configs.Add(CommlockProtectStatus);

            var CommlockEnabledStatus = new SystemConfig("CommlockEnabledStatus", GlobalMaster.GetStringResourceByKey("Enabled", "Status"), 0);
            CommlockEnabledStatus.IsTextBox = true;
            CommlockEnabledStatus.IsText = true;

            CommlockEnabledStatus.CanRead = true;
            // Same 0xEF request as the threshold and protect-status reads.
            CommlockEnabledStatus.Read = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF));
            });

            Commlock.Configs.Add(CommlockEnabledStatus);

            Commlock.HasRead = true;
            Commlock.ReadTitle = GlobalMaster.GetStringResourceByKey("CommlockEnable");
            // The pack-level Read button is relabelled with the CommlockEnable resource and sends
            // code 0xEA instead of a read.
            Commlock.Read = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEA));
            });

            Commlock.HasWrite = true;
            Commlock.WriteTitle = GlobalMaster.GetStringResourceByKey("Unprotected");
            // The pack-level Write button is relabelled Unprotected. It runs a fixed three-step
            // sequence synchronously inside the command.
            Commlock.Write = new RelayCommand(() =>
            {
                // Order matters: code 0xEB goes first, then RestoreStatus, then 0xED, with 700 ms
                // pauses between. The two Thread.Sleep calls block the invoking thread for about
                // 1.4 s in total.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEB));
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xED));
            });

            Commlock.HasConnect = true;
            Commlock.ConnectTitle = GlobalMaster.GetStringResourceByKey("CloseFangDao");
            // The Connect button, relabelled CloseFangDao, repeats the Write sequence but ends
            // with code 0xEC instead of 0xED.
            Commlock.Connect = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEB));
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                // Only this last code differs between the Connect and Write sequences. The 0xEB
                // send and the RestoreStatus step before it are identical.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEC));
            });


            Packs.Add(Commlock);

            // Callers receive the groups in the order added. Position-based lookups such as
            // SystemCfgs[1] and SystemCfgs[6] above depend on that order being kept.
            return Packs;
        }

        
    }
}
