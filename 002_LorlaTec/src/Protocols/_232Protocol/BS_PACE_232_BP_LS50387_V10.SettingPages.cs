/*
 * Builds this protocol's setting pages. These are the temperature form rows, the parameter pack
 * list (the base list plus rows for this protocol), and the system-setting packs with their
 * calibration, reset, read and write buttons. Most buttons follow one pattern. They resolve the
 * BMS, the task manager and the communication link for the selected protocol at press time. When
 * connected, they then run a background task that pauses polling, enqueues one frame built from
 * the BMS values and resumes polling. The heating-film and under-voltage lock packs instead hand
 * frames built by this class to GlobalMaster.CheckConnect2TransferEnqueue. Some handlers read
 * values back from bms.SystemCfgs by position, and those positions line up with the order packs
 * and rows are added here.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using System.Collections.ObjectModel;
using Autofac;
using GalaSoft.MvvmLight.Command;
using System.Threading;
using System.Threading.Tasks;
using Panuon.UI.Silver;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_LS50387_V10 : RS232Protocal
    {

        /// <summary>
        /// 温度行：AnalyseData 按 FormCfg2 枚举放值：0xDD 为 ChargeLowTemp、ChargeHighTemp，0xDF 为 DisChangeLowTemp、
        /// DisChangeHighTemp，0xE1 为 BMSHighTemp；0xE7 未命名，按命令码称呼。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // After the leading false come three title and flag pairs, in order: the BMS OTP
            // title, then two group titles made from command 0xE7 with second argument 2 and then
            // 1. Only the middle pair carries true, so swapping the pairs changes which row gets
            // that flag.
            return ChargeDischargeTemperatureRows(false, ("BMS " + Text("OTP"), false), (GroupTitle(0xE7, 2), true), (GroupTitle(0xE7, 1), false));
        }

        /// <summary>
        /// 参数页：充电过流2与其延时（BmsCfgs[0] 的 3、4 项），告警恢复帧 0xE8/0xE9 的充电、放电过流告警恢复值（[0] 的 5 项、[2] 的 6 项），均衡参数 0xB6 的第三个值（[3] 的 4 项），告警恢复帧末尾的 2 个值（BmsCfgs[4]），再加按名称读写的行。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // Each wrapper takes the collection returned by the one inside it, so rows are added
            // in this order: the base list, charge overcurrent 2, current warning recovery, the
            // recovery-frame tail with count 2, and last the LS50387 rows addressed by name. The 2
            // passed to WithRecoveryTail is the number of trailing values taken from the recovery
            // frame.
            return WithLS50387Rows(WithRecoveryTail(WithCurrentWarningRecovery(WithChargeCurrentProtect2(base.GenSettingPack())), 2));
        }

        /// <summary>
        /// 系統設置用的预置包
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Packs are added in display order. The index pairs used by the handlers below
            // (current pack at 1, cycle-count pack at 6) match this order, so inserting a pack
            // ahead of them shifts what those handlers touch.
            var setList = new ObservableCollection<SystemSettingPack>();

            #region 电压校准
            // The voltage pack holds two calibration-only rows, base voltage and total voltage,
            // both entered in text boxes.
            var calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };
            var loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true };
            // Services are resolved when the button is pressed, not when the page is built, so the
            // command uses whatever link ConfigManager has selected at that moment. When the BMS
            // is not connected the press does nothing and shows no message.
            loadConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task, so the UI thread is not held while
                    // polling is paused and the frame is queued.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling can't be paused, the handler returns before building a frame
                        // and also skips ContinuePolling, so polling stays in whatever state
                        // StopPolling left it.
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The link builds the reference-voltage calibration frame from the BMS
                        // instance. The frame is queued while polling is paused, and polling
                        // resumes only after the enqueue.
                        var pack = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);
            // loadConfig is reassigned for the next row. None of the handlers here capture
            // loadConfig or calPack, so reusing the variables leaves earlier rows' commands
            // unchanged.
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true };
            loadConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The total-voltage row follows the same stop, enqueue and continue
                        // sequence, with the frame from CalibrationTotalVoltage.
                        var pack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);
            setList.Add(calPack);
            #endregion

            #region 电流校准
            // The current pack's rows are added as charge current, zero current, then discharge
            // current. The two reset handlers below depend on exactly this order.
            calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance) { CanCalibration = true, IsTextBox = true };
            loadConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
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
            //充电电流归零
            loadConfig.CanReset = true;
            // The reset does not use a separate frame. It zeroes the entered value and sends the
            // ordinary charging-current calibration.
            loadConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        // [1][0] is the current pack's first row, charge current, as built here.
                        // Writing 0 before CalibrationChargingCurrent reads the BMS makes the
                        // calibration carry a zero, for example an entered 12.5 becomes 0 before
                        // the frame is built.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);


            // The zero-current row has only a calibration button, which uses
            // CurrentZeroCalibration and offers no reset.
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true };
            loadConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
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
            calPack.Configs.Add(loadConfig);

            //放电电流校准
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance) { CanCalibration = true, IsTextBox = true };
            // The discharge-current row mirrors the charge-current row, with its own calibration
            // and reset buttons.
            loadConfig.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The frame comes from CalibrationDisChargingCurrent, which reads the
                        // discharge value entered in this row.
                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            loadConfig.CanReset = true;
            loadConfig.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // [1][2] is the third row of the current pack, discharge current, because
                        // the zero-current row sits between it and charge current. Zeroing it
                        // first makes the following calibration send 0.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);
            setList.Add(calPack);
            #endregion

            #region BMS地址/电池数量 設置
            // The BMS address / battery count pack has a single write-only text row sent through
            // SetNumberOfBattery.
            calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true
            };

            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        var cmd = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);
            setList.Add(calPack);
            #endregion

            #region  电流上限参数
            calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The start-up current row's item source is set with (1, 1, 230). The row has both a
            // write and a read button.
            loadConfig.SetItemSource(1, 1, 230);
            loadConfig.CanWrite = true;
            loadConfig.IsTextBox = true;
            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // This write and the interval row's write both call
                        // SetCurrentLimitParameters(bms), so pressing either sends the same kind
                        // of frame built from the whole BMS state, not just this row.
                        var cmd = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            loadConfig.CanRead = true;
            loadConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // Reads target only bms.SelectPack, while writes pass the whole BMS.
                        var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);

            // This row is built with a string key instead of BmsInstance. The write handler looks
            // it up again through GlobalMaster.GetSystemConfig("0x99_0809"), so both strings must
            // stay identical or the lookup fails.
            loadConfig = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"));
            loadConfig.SetItemSource(5, 1, 100);
            loadConfig.IsCheckBox = true;
            loadConfig.CanWrite = true;
            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // A checked box (BValue true) sends ControlCategory.Pack_Heat_Start and an
                        // unchecked box sends Pack_Heat_Stop, both for the selected pack. No link
                        // is resolved because ControlCommand is a method of this protocol class.
                        var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.Pack_Heat_Start : ControlCategory.Pack_Heat_Stop, bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            loadConfig.CanRead = true;
            // This read sends no frame and does not pause polling. Its task only sets
            // DefaultStatus to true when connected.
            loadConfig.Read = new RelayCommand(() =>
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
            calPack.Configs.Add(loadConfig);

            // The interval row is keyed by the string
            // "SysConfig_StartUpCurrentSettingIntervalTime" and labelled from the Interval and
            // Time resources. Its item source is set with (1, 1, 350).
            loadConfig = new SystemConfig("SysConfig_StartUpCurrentSettingIntervalTime", GlobalMaster.GetStringResourceByKey("Interval", "Time"));
            loadConfig.SetItemSource(1, 1, 350);
            loadConfig.CanWrite = true;
            loadConfig.IsTextBox = true;
            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        var cmd = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            loadConfig.CanRead = true;
            loadConfig.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The read uses the same ReadCurrentLimitParameters(bms.SelectPack) call
                        // as the start-up current row, so either row's read button requests the
                        // same data.
                        var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);
            setList.Add(calPack);
            #endregion

            #region 間充上限
            calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // This row is a combo box rather than a text box. Its item source is set with (75, 1,
            // 96), and it can only be written.
            loadConfig.IsComboBox = true;
            loadConfig.SetItemSource(75, 1, 96);
            loadConfig.CanWrite = true;
            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // The intermittent-charge limit is sent through
                        // SetCapacityReleasePercentage, which builds its frame from the BMS.
                        var cmd = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);
            setList.Add(calPack);
            #endregion

            #region 电量容量设置
            // The three capacity rows (remaining, full, design) have no commands of their own.
            // Reading and writing happen only through the pack-level buttons set up below.
            calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };
            calPack.Configs.Add(loadConfig);
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };
            calPack.Configs.Add(loadConfig);
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };
            calPack.Configs.Add(loadConfig);
            calPack.HasRead = true;
            calPack.HasWrite = true;
            calPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        // One write sends all three capacity values in a single frame built from
                        // the BMS. The read below asks only for the selected pack.
                        var cmd = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            setList.Add(calPack);
            #endregion

            #region 總使用次數設定
            calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The item source is set with (0, 1, 65535), but the write handler applies its own
            // bound check.
            loadConfig.SetItemSource(0, 1, 65535);
            loadConfig.IsTextBox = true;
            loadConfig.CanWrite = true;
            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Only values from 0 to 65534 are sent. 65534 passes, while 65535 fails the < test
                // and a negative value fails the >= test, and in those cases the press does
                // nothing without any message. [6][0] is the cycle-count pack's only row in this
                // method's order.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var configManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            var cmd = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            calPack.Configs.Add(loadConfig);
            setList.Add(calPack);
            #endregion

            #region 产品信息
            calPack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            // Both product-info rows are free-text (IsText) with write only. The BMS information
            // goes through SetBMSProductInformation and the pack information through
            // SetPACKProductInformation.
            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance) { IsText = true, IsTextBox = true, CanWrite = true };
            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }
                        var cmd = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);

            loadConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance) { IsText = true, IsTextBox = true, CanWrite = true };
            loadConfig.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                        {
                            return;
                        }

                        var cmd = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            calPack.Configs.Add(loadConfig);
            setList.Add(calPack);
            #endregion

            #region 加热膜设置
            // The heating pack is built without BmsInstance. Its rows are keyed by string ids, and
            // the status checkbox shows Enabled or DisEnabled as its two states.
            calPack = new SystemSettingPack()
            {
                Title = GlobalMaster.GetStringResourceByKey("MO_Heating")
            };
            loadConfig = new SystemConfig("MO_HeatingMO_HeatingStatus", GlobalMaster.GetStringResourceByKey("MO_Heating", "Status"))
            {
                IsCheckBox = true,
                CheckBoxHightContent = "Enabled",
                CheckBoxLowContent = "DisEnabled"
            };
            calPack.Configs.Add(loadConfig);
            // The open and close temperature rows append ℃ to their labels and are plain text
            // boxes with no per-row commands.
            loadConfig = new SystemConfig("MO_HeatingOpenTemperature", GlobalMaster.GetStringResourceByKey("Open", "Temperature") + "℃")
            {
                IsTextBox = true
            };
            calPack.Configs.Add(loadConfig);
            loadConfig = new SystemConfig("MO_HeatingCloseTemperature", GlobalMaster.GetStringResourceByKey("Close", "Temperature") + "℃")
            {
                IsTextBox = true
            };
            calPack.Configs.Add(loadConfig);
            calPack.HasRead = true;
            // Read and write act on the whole pack, enqueueing C_0xFBH(null) and C_0xFAH(null).
            // They go through GlobalMaster.CheckConnect2TransferEnqueue instead of the StopPolling
            // pattern and start no task, so they run on the thread that executes the command.
            calPack.Read = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFBH(null));
            });
            calPack.HasWrite = true;
            calPack.Write = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFAH(null));
            });
            setList.Add(calPack);
            #endregion

            #region 欠压锁定
            calPack = new SystemSettingPack(BmsInstance)
            {
                Title = GlobalMaster.GetStringResourceByKey("Commlock")
            };
            // The threshold row reads with sub-code 0xEF and writes with 0xEE, both passed to
            // C_0xFFH.
            loadConfig = new SystemConfig("CommlockThreshold", GlobalMaster.GetStringResourceByKey("Threshold"))
            {
                IsTextBox = true,
                CanRead = true,
                Read = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF)); }),
                CanWrite = true,
                Write = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEE)); })
            };
            calPack.Configs.Add(loadConfig);
            // The protect-status and enabled-status rows are read-only text. They use the same
            // 0xEF request as the threshold row, so reading any of the three rows issues the same
            // frame.
            loadConfig = new SystemConfig("CommlockProtectStatus", GlobalMaster.GetStringResourceByKey("Protect", "Status"))
            {
                IsTextBox = true,
                IsText = true,
                CanRead = true,
                Read = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF)); })
            };
            calPack.Configs.Add(loadConfig);
            loadConfig = new SystemConfig("CommlockEnabledStatus", GlobalMaster.GetStringResourceByKey("Enabled", "Status"))
            {
                IsTextBox = true,
                IsText = true,
                CanRead = true,
                Read = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEF)); })
            };
            calPack.Configs.Add(loadConfig);
            calPack.HasRead = true;
            calPack.ReadTitle = GlobalMaster.GetStringResourceByKey("CommlockEnable");
            // The pack-level read, titled from CommlockEnable, sends sub-code 0xEA.
            calPack.Read = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEA)); });
            calPack.HasWrite = true;
            calPack.WriteTitle = GlobalMaster.GetStringResourceByKey("Unprotected");
            // Write and Connect run the same three steps: 0xEB, then GlobalMaster.RestoreStatus,
            // then a final sub-code (0xED here, 0xEC for Connect). Two 700 ms sleeps space the
            // steps on the thread executing the command, so one press blocks that thread for at
            // least 1.4 s. Without the sleeps the steps would run back to back.
            calPack.Write = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEB));
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xED));
            });
            calPack.HasConnect = true;
            calPack.ConnectTitle = GlobalMaster.GetStringResourceByKey("CloseFangDao");
            // Connect, titled from CloseFangDao, differs from Write only in its final sub-code
            // 0xEC.
            calPack.Connect = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEB));
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(0xEC));
            });
            setList.Add(calPack);
            #endregion
            // The caller receives the packs in the order added above, which the index-based
            // handlers rely on.
            return setList;
        }
    }
}
