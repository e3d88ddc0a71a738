/*
 * Builds the two settings pages for this protocol. GenSettingPack takes the base parameter page
 * and passes it through three helpers. GenSystemSettingPack builds the system page as an ordered
 * list of titled groups of SystemConfig rows, and most rows get RelayCommands. These commands
 * resolve BMS, ConfigManager, TaskManager and the CommunicationLink for the selected protocol when
 * clicked. If the BMS is connected, they start a background task that stops polling, asks the link
 * for a frame, enqueues it and resumes polling. Some handlers reach rows through bms.SystemCfgs by
 * position, so the order of groups and rows built here matters.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnitsNet;
using UnitsNet.Units;
using static System.Collections.Specialized.BitVector32;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_LS50387_V10 : RS485Protocal
    {
        /// <summary>
        /// 参数页：告警恢复帧 0xE8/0xE9 的充电、放电过流告警恢复值（BmsCfgs[0] 的 3 项、[2] 的 6 项），均衡参数 0xB6 的第三个值（[3] 的 4 项），告警恢复帧末尾的 2 个值（BmsCfgs[4]），再加按名称读写的行。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The calls run from the inside out: the base page is built first, the recovery values
            // are added, then the two-value tail, then the LS50387 rows. Each helper takes the
            // collection returned by the one before it, so changing the nesting changes the order
            // in which they run.
            return WithLS50387Rows(WithRecoveryTail(WithCurrentWarningRecovery(base.GenSettingPack()), 2));
        }

        /// <summary>
        /// Builds the system page in one pass. Each group is created, titled and filled with rows
        /// before it is added to the collection. Position in the collection is therefore fixed by
        /// the order of the Add calls: voltage 0, current 1, battery count 2, start-up current 3,
        /// intermittent charge 4, capacity 5, cycle count 6, product info 7, heating 8.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The collection and the two locals are reused for every group and row. Each
            // reassignment starts a new object, and the previous one stays reachable only through
            // the collection or its group.
            ObservableCollection<SystemSettingPack> collection = new ObservableCollection<SystemSettingPack>();
            SystemSettingPack systemSettingPack = null;
            SystemConfig systemCfg = null;
            // Groups from here through product info are bound to BmsInstance. The heating group
            // further down uses the parameterless constructor instead.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Label text comes from the current resource language when this method runs, so a
            // later language change does not update these labels.
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            systemCfg.IsTextBox = true;
            systemCfg.CanCalibration = true;
            // Everything is resolved inside the lambda, at click time, so the link always matches
            // the protocol selected at that moment. The IsConnect check runs on the caller's
            // thread before any task starts. When the BMS is not connected, the click does nothing
            // and sends nothing.
            systemCfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // The frame is built and queued on a pool thread, so the UI thread does not
                    // wait for StopPolling.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the task returns before building a frame.
                        // In that case nothing is queued, and ContinuePolling is not called by
                        // this handler.
                        if (!taskManager.StopPolling()) return;
                        // The link builds the calibration frame from the current state of bms, so
                        // the value typed into the row must already be stored there when the task
                        // runs.
                        var pack = linkInstance.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        // Polling resumes only after the frame has been handed to the queue.
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);
            // Same flow as the base-voltage row, but the link is asked for the total-voltage
            // calibration frame.
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0.0, BmsInstance);
            systemCfg.IsTextBox = true;
            systemCfg.CanCalibration = true;
            systemCfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var pack = linkInstance.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            // The voltage group goes in at index 0.
            collection.Add(systemSettingPack);

            // The current group goes in at index 1. Both Reset handlers below rely on this index.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0.0, BmsInstance);
            systemCfg.CanCalibration = true;
            systemCfg.IsTextBox = true;
            // Calibrates the charge current from the value in this row, using the same stop,
            // build, enqueue and resume sequence.
            systemCfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var pack = linkInstance.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Reset reuses the charge-current calibration frame but first forces the set value to
            // zero.
            systemCfg.CanReset = true;
            systemCfg.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // SystemCfgs[1].Configs[0] is the second group's first row, which is the
                        // charge-current row built here when SystemCfgs holds this collection. For
                        // example, a typed value of 12.5 is overwritten with 0 before the frame is
                        // built, so the device receives a zero calibration. Adding a row before
                        // this one would shift the index onto a different row.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0.0f;
                        var pack = linkInstance.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            // The zero-current row only calibrates. It has no Reset, because the link's
            // zero-calibration frame is built without a typed target being cleared first.
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0.0, BmsInstance);
            systemCfg.IsTextBox = true;
            systemCfg.CanCalibration = true;
            systemCfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var pack = linkInstance.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            // The discharge row mirrors the charge row, but uses the discharge calibration frame.
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0.0, BmsInstance);
            systemCfg.CanCalibration = true;
            systemCfg.IsTextBox = true;
            systemCfg.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var pack = linkInstance.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemCfg.CanReset = true;
            systemCfg.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // Index 2 in group 1 is the discharge row: charge is 0, zero current is 1,
                        // discharge is 2. The value is zeroed before the frame is built, as in the
                        // charge reset.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0.0f;
                        var pack = linkInstance.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            collection.Add(systemSettingPack);

            // The battery-count group goes in at index 2 and offers only a write.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0.0, BmsInstance);
            systemCfg.IsTextBox = true;
            systemCfg.CanWrite = true;
            systemCfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The frame carries whatever count is stored in bms when the task runs.
                        var pack = linkInstance.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            collection.Add(systemSettingPack);

            // The start-up current group goes in at index 3. Its first and third rows share the
            // same write and read frames.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0.0, BmsInstance);
            systemCfg.SetItemSource(1, 1, 350);
            systemCfg.CanWrite = true;
            systemCfg.IsTextBox = true;
            systemCfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // SetCurrentLimitParameters builds one frame from bms. Writing this row
                        // therefore also sends the interval value currently held in bms, and
                        // writing the interval row sends this value.
                        var pack = linkInstance.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemCfg.CanRead = true;
            systemCfg.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // 线程操作后可以进入轮询状态.或者获取到需要的报文之后再取消禁用
                        var pack = linkInstance.ReadCurrentLimitParameters(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);
            // This row uses the key-based constructor. GlobalMaster.GetSystemConfig("0x99_0809")
            // in the write handler finds the row by this key, so the two strings must stay
            // identical.
            systemCfg = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0.0f);
            systemCfg.SetItemSource(5, 1, 100);
            systemCfg.IsCheckBox = true;
            systemCfg.CanWrite = true;
            // Only the BMS and TaskManager are resolved, because the frame comes from this
            // protocol's own ControlCommand rather than from the link.
            systemCfg.Write = new RelayCommand(() =>
            {
                //设置限流参数
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The checkbox state is read when the task runs. For example, BValue true
                        // sends the 开启SOC恒压限流 command and anything else sends 关闭SOC恒压限流, each
                        // addressed to bms.Adr.
                        var pack = this.ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue == true) ? ControlCategory.开启SOC恒压限流 : ControlCategory.关闭SOC恒压限流, bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemCfg.CanRead = true;
            // Read sends no frame and does not pause polling. When connected, it only sets
            // DefaultStatus to true on a background task.
            systemCfg.Read = new RelayCommand(() =>
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            // The key is a resource-style name, while the label is looked up from the two keys
            // "Interval" and "Time".
            systemCfg = new SystemConfig("SysConfig_StartUpCurrentSettingIntervalTime", GlobalMaster.GetStringResourceByKey("Interval", "Time"), 0.0);
            systemCfg.SetItemSource(1, 1, 350);
            systemCfg.CanWrite = true;
            systemCfg.IsTextBox = true;
            // Same write as the start-up current row: SetCurrentLimitParameters builds both values
            // into one frame.
            systemCfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var pack = linkInstance.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemCfg.CanRead = true;
            // Same read as the start-up current row, so either Read button fetches both values.
            systemCfg.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // 线程操作后可以进入轮询状态.或者获取到需要的报文之后再取消禁用
                        var pack = linkInstance.ReadCurrentLimitParameters(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            collection.Add(systemSettingPack);

            // The intermittent-charge group goes in at index 4. The value is picked from a combo
            // box filled by SetItemSource(75, 1, 96).
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0.0, BmsInstance);
            systemCfg.IsComboBox = true;
            systemCfg.SetItemSource(75, 1, 96);
            systemCfg.CanWrite = true;
            systemCfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The frame is built from the percentage stored in bms at the time the
                        // task runs.
                        var pack = linkInstance.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            collection.Add(systemSettingPack);

            // The capacity group goes in at index 5. Its three rows have no commands of their own,
            // and the group-level Read and Write below handle them together.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0.0, BmsInstance);
            systemCfg.IsTextBox = true;
            systemSettingPack.Configs.Add(systemCfg);
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0.0, BmsInstance);
            systemCfg.IsTextBox = true;
            systemSettingPack.Configs.Add(systemCfg);
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0.0, BmsInstance);
            systemCfg.IsTextBox = true;
            systemSettingPack.Configs.Add(systemCfg);

            systemSettingPack.HasRead = true;
            systemSettingPack.HasWrite = true;
            // One write sends remaining, full and design capacity together in a single frame built
            // from bms.
            systemSettingPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        var pack = linkInstance.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // One read requests all three capacity values using only the device address.
            systemSettingPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // As in the other handlers, if polling cannot be paused, the request is
                        // dropped without resuming polling.
                        if (!taskManager.StopPolling())
                            return;
                        var pack = linkInstance.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }

            });
            collection.Add(systemSettingPack);

            // The cycle-count group goes in at index 6. The Write handler below reads it back as
            // SystemCfgs[6].
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0.0, BmsInstance);
            // The bounds passed here are 0 and ushort.MaxValue, the same two limits the Write
            // handler checks before sending.
            systemCfg.SetItemSource(0, 1, ushort.MaxValue);
            systemCfg.IsTextBox = true;
            systemCfg.CanWrite = true;
            systemCfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // This check runs before the connection check and before any task starts. A value
                // of 70000 or -1 returns at once. A value of 65535 also returns, because the test
                // is >=. A value of 120 passes on.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= ushort.MaxValue || bms.SystemCfgs[6].Configs[0].SetValue < 0) return;
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The frame is built from the stored value, which has passed the range
                        // check above.
                        var pack = linkInstance.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            collection.Add(systemSettingPack);

            // The product-info group goes in at index 7. Both rows are marked as text rows, so
            // their values are edited as text.
            systemSettingPack = new SystemSettingPack(BmsInstance);
            systemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0.0, BmsInstance);
            systemCfg.IsText = true;
            systemCfg.IsTextBox = true;
            systemCfg.CanWrite = true;
            systemCfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The BMS product information frame is built from bms when the task runs.
                        var pack = linkInstance.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);

            systemCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0.0, BmsInstance);
            systemCfg.IsText = true;
            systemCfg.IsTextBox = true;
            systemCfg.CanWrite = true;
            systemCfg.CanWrite = true;
            systemCfg.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var linkInstance = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling()) return;
                        // The pack product information uses its own frame, separate from the BMS
                        // row above.
                        var pack = linkInstance.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            systemSettingPack.Configs.Add(systemCfg);
            collection.Add(systemSettingPack);
            // The heating group goes in at index 8. It is built without BmsInstance, and its rows
            // use key-based constructors.
            systemSettingPack = new SystemSettingPack();
            systemSettingPack.Title = GlobalMaster.GetStringResourceByKey("MO_Heating");
            systemCfg = new SystemConfig("MO_HeatingMO_HeatingStatus", GlobalMaster.GetStringResourceByKey("MO_Heating", "Status"), 0.0);
            systemCfg.IsCheckBox = true;
            // These strings are passed directly as the checkbox's on and off text, without a
            // resource lookup.
            systemCfg.CheckBoxHightContent = "Enabled";
            systemCfg.CheckBoxLowContent = "DisEnabled";
            systemSettingPack.Configs.Add(systemCfg);
            // The degree sign is appended after the two-key resource lookup, so it appears in
            // every language.
            systemCfg = new SystemConfig("MO_HeatingOpenTemperature", GlobalMaster.GetStringResourceByKey("Open", "Temperature") + "℃", 0.0);
            systemCfg.IsTextBox = true;
            systemSettingPack.Configs.Add(systemCfg);
            systemCfg = new SystemConfig("MO_HeatingCloseTemperature", GlobalMaster.GetStringResourceByKey("Close", "Temperature") + "℃", 0.0);
            systemCfg.IsTextBox = true;
            systemSettingPack.Configs.Add(systemCfg);
            systemSettingPack.HasRead = true;
            // This read bypasses the TaskManager pattern used above. C_0xFBH(null) is evaluated
            // before CheckConnect2TransferEnqueue is called, so the frame is built even when the
            // helper then decides not to send it.
            systemSettingPack.Read = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFBH(null));
            });
            systemSettingPack.HasWrite = true;
            // The write follows the same path as the read, but uses the frame from C_0xFAH(null).
            systemSettingPack.Write = new RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0xFAH(null));
            });
            collection.Add(systemSettingPack);
            // The caller receives groups in the fixed order of the Add calls above, and the
            // index-based handlers depend on that order.
            return collection;
        }
    }
}
