/*
 * Builds the setting pages this RS485 protocol shows. Each SystemSettingPack groups SystemConfig
 * entries, and the buttons on a pack or on an entry are bound to RelayCommands. Nearly every
 * command follows one pattern: resolve BMS, TaskManager and the CommunicationLink for the selected
 * protocol, and do nothing if the BMS is not connected. Otherwise, on a thread-pool task, it stops
 * polling, enqueues one request pack built by the link, and resumes polling. Read requests carry
 * only the BMS address, while writes and calibrations pass the whole BMS object. A few commands
 * reach into bms.SystemCfgs by fixed index, and those indexes match the positions pages and
 * entries take in the list built here.
 */
using System.Threading.Tasks;

using LorlaTec.Interface;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Model;
using LorlaTec.Abstract;
using System.Net.NetworkInformation;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// DM PACE的RS485协议 V1.5版(精简过)
    /// </summary>
    public partial class DM_PACE_RS485_V15: RS485Protocal
    {
        /// <summary>
        /// Builds a new collection with new command objects on every call; nothing is cached. Pages
        /// are appended in a fixed order, so the voltage page is at position 0, current at 1, cycle
        /// count at 6 and product info at 7. The Reset, cycle-count and product-info commands below
        /// depend on those positions, so inserting, removing or reordering a page ahead of them
        /// shifts what they read or write.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Insertion order into this collection is significant, because later commands index
            // bms.SystemCfgs by position.
            ObservableCollection<SystemSettingPack> sysPacks = new ObservableCollection<SystemSettingPack>();
            #region 校准
            // Voltage page, position 0. It holds two entries that each have only a Calibration
            // command; the pack itself has no Read or Write.
            SystemSettingPack voltageSP = new SystemSettingPack(BmsInstance);
            voltageSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig baseVoltageCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            baseVoltageCfg.IsTextBox = true;
            // CanCalibration is always set together with the Calibration command assigned next;
            // every calibrated entry in this method sets both.
            baseVoltageCfg.CanCalibration = true;
            baseVoltageCfg.Calibration = new RelayCommand(() => 
            {
                // The services are resolved each time the command runs, not when the page is
                // built. The link therefore follows whatever ConfigManager.SelectedProtocolName
                // holds at the moment of the click.
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                // The connection test runs on the calling thread before any background work
                // starts. When the BMS is disconnected the click does nothing and reports nothing.
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task so the command returns at once. The
                    // task is neither stored nor awaited, so two quick clicks can start two
                    // overlapping tasks.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // If StopPolling(true) returns false, the whole step is abandoned: no pack
                        // is built or enqueued, and ContinuePolling is not called.
                        if (!taskManager.StopPolling(true))
                            return;
                        // The link builds the request from the BMS object it receives; the entry's
                        // own text box value is not passed directly.
                        var sendPack = commLink.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling resumes only after the pack has been handed to Transfer_Enqueue,
                        // so the request is queued while polling is stopped.
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageSP.Configs.Add(baseVoltageCfg);
            SystemConfig totalVoltageCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            totalVoltageCfg.IsTextBox = true;
            totalVoltageCfg.CanCalibration = true;
            // Same sequence as the base-voltage command; only the builder differs,
            // CalibrationTotalVoltage instead of CalibrationReferenceVoltage.
            totalVoltageCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = commLink.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue( sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            voltageSP.Configs.Add(totalVoltageCfg);
            sysPacks.Add(voltageSP);

            // Current page, position 1. Its entries are added in a fixed order: charge current at
            // Configs[0], zero current at Configs[1] and discharge current at Configs[2]. Both
            // Reset commands below write to positions 0 and 2 by index.
            SystemSettingPack currentSP = new SystemSettingPack(BmsInstance);
            currentSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            //充电电流校准
            SystemConfig curCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            curCfg.CanCalibration = true;
            curCfg.IsTextBox = true;
            // Charge-current calibration. The pack is built by CalibrationChargingCurrent from the
            // current BMS values.
            curCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = commLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            curCfg.CanReset = true;
            // Reset does not use a separate builder. It zeroes the stored value and then sends the
            // same calibration request as the Calibration button.
            curCfg.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Clears the stored value before the pack is built, so the request goes
                        // out with 0 as its value. SystemCfgs[1].Configs[0] matches this page at
                        // position 1 and curCfg at entry position 0. If either moves, a different
                        // value is zeroed.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        // Built after the assignment above, so it picks up the 0 rather than
                        // whatever the user typed.
                        var sendPack = commLink.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSP.Configs.Add(curCfg);

            //零点电流校准
            SystemConfig curDisCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            curDisCfg.IsTextBox = true;
            curDisCfg.CanCalibration = true;
            // Zero-current calibration has only a Calibration command and no Reset. The pack comes
            // from CurrentZeroCalibration.
            curDisCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = commLink.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSP.Configs.Add(curDisCfg);

            //放电电流校准
            SystemConfig curDisCfg1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            curDisCfg1.CanCalibration = true;
            curDisCfg1.IsTextBox = true;
            // Discharge-current calibration, built by CalibrationDisChargingCurrent from the BMS
            // values.
            curDisCfg1.Calibration = new RelayCommand(() => 
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var sendPack = commLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            curDisCfg1.CanReset = true;
            // Mirrors the charge-current Reset: it zeroes the discharge value and sends the
            // discharge calibration request.
            curDisCfg1.Reset = new RelayCommand(() => 
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Configs[2] is curDisCfg1, not index 1, because the zero-current entry
                        // curDisCfg is added between the charge and discharge entries. Adding
                        // another entry before it would move this index.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var sendPack = commLink.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentSP.Configs.Add(curDisCfg1);
            sysPacks.Add(currentSP);
            #endregion

            #region BMS_NUM_Setting
            // Battery-count page, position 2. It has one entry with a Write command only; no read
            // is offered.
            SystemSettingPack bmsNumSP = new SystemSettingPack(BmsInstance);
            bmsNumSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig bataryNumCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            bataryNumCfg.IsTextBox = true;
            bataryNumCfg.CanWrite = true;
            bataryNumCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetNumberOfBattery builds the request from the BMS object, not from the
                        // entry itself.
                        var sendPack = commLink.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            bmsNumSP.Configs.Add(bataryNumCfg);
            sysPacks.Add(bmsNumSP);
            #endregion

            #region 启动电流
            // Start-up current page, position 3. It holds a numeric entry and a limit check box,
            // and each has its own Read and Write.
            SystemSettingPack curSetSP = new SystemSettingPack(BmsInstance);
            curSetSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startCurrentCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startCurrentCfg.SetItemSource(1, 1, 350);
            startCurrentCfg.CanWrite = true;
            startCurrentCfg.IsTextBox = true;
            startCurrentCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Write sends the whole BMS to SetCurrentLimitParameters, which takes the
                        // values it needs from that object.
                        var sendPack = commLink.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startCurrentCfg.CanRead = true;
            startCurrentCfg.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read sends only the BMS address; no value from the entry goes into this
                        // request.
                        var sendPack = commLink.ReadCurrentLimitParameters(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            curSetSP.Configs.Add(startCurrentCfg);

            // Unlike every other entry, this one is built from a string key and a title taken from
            // GlobalMaster, with no BMS instance. The key "0x99_0809" is the same literal the
            // Write command looks up, so the two strings must stay identical.
            SystemConfig limetCfg = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limetCfg.SetItemSource(5, 1, 100);
            limetCfg.IsCheckBox = true;
            limetCfg.CanWrite = true;
            // This Write resolves neither ConfigManager nor a link. The pack comes from this
            // protocol's own ControlCommand.
            limetCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The check box state is read back through GlobalMaster when the command
                        // runs: true selects ControlCategory.StartLimit and false selects
                        // StopLimit. Only the BMS address is sent with the category.
                        var sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.StartLimit : ControlCategory.StopLimit , bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            limetCfg.CanRead = true;
            // This Read sends nothing on the link and does not stop or resume polling. When
            // connected, it only sets DefaultStatus to true on a background task.
            limetCfg.Read = new RelayCommand(() => 
            {
                if (BootStrapper.Resolve<BMS>().IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            curSetSP.Configs.Add(limetCfg);
            sysPacks.Add(curSetSP);
            #endregion

            #region 充放电断续
            // Intermittent charge page, position 4. It has one combo box entry with Write only.
            SystemSettingPack chargeCircleSP = new SystemSettingPack(BmsInstance);
            chargeCircleSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig circleCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            circleCfg.IsComboBox = true;
            circleCfg.SetItemSource(75, 1, 96);
            circleCfg.CanWrite = true;
            circleCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SetCapacityReleasePercentage builds the request from the BMS values, so
                        // the combo box choice reaches it through the BMS object rather than as an
                        // argument.
                        var sendPack = commLink.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            chargeCircleSP.Configs.Add(circleCfg);
            sysPacks.Add(chargeCircleSP);
            #endregion

            #region 电量
            // Capacity page, position 5. The three text entries have no commands of their own.
            // HasRead and HasWrite put a single Read and Write on the pack, so all three values
            // travel in one request each way.
            SystemSettingPack powerSP = new SystemSettingPack(BmsInstance);
            powerSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig remCapCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            remCapCfg.IsTextBox = true;
            powerSP.Configs.Add(remCapCfg);
            SystemConfig usefulCapCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            usefulCapCfg.IsTextBox = true;
            powerSP.Configs.Add(usefulCapCfg);
            SystemConfig designCapCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            designCapCfg.IsTextBox = true;
            powerSP.Configs.Add(designCapCfg);
            powerSP.HasRead = true;
            powerSP.HasWrite = true;
            powerSP.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Receives the whole BMS, so the builder gathers the remaining, full and
                        // design capacity values itself; the entries are not passed.
                        var sendPack = commLink.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            powerSP.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The read request carries only the address; the pack's three entries are
                        // not passed.
                        var sendPack = commLink.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sysPacks.Add(powerSP);
            #endregion


            #region 历史数据的充放电次数设置
            // Cycle-count page, position 6. It has one text entry with Write only.
            SystemSettingPack chargeNumSP = new SystemSettingPack(BmsInstance);
            chargeNumSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            SystemConfig chargeNumCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            chargeNumCfg.SetItemSource( 0, 1, 65535);
            chargeNumCfg.IsTextBox = true;
            chargeNumCfg.CanWrite = true;
            chargeNumCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The range check runs on the calling thread before the services are resolved or
                // the connection is tested. It reads the value through
                // bms.SystemCfgs[6].Configs[0], which matches this page at position 6 and its only
                // entry. Only 0 to 65534 pass: 1200 is sent, while 65535 or -1 make the click do
                // nothing.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // SetNumberOfCharges builds from the BMS, so the value checked above
                            // is the one it finds there.
                            var sendPack = commLink.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            chargeNumSP.Configs.Add(chargeNumCfg);
            sysPacks.Add(chargeNumSP);
            #endregion


            #region 产品信息
            // Product-info page, position 7. It has one text entry with Write only.
            SystemSettingPack productSP = new SystemSettingPack(BmsInstance);
            productSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig productInfosCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            // IsText is set together with IsTextBox only on the product-info, IP address, port and
            // cloud key and password entries.
            productInfosCfg.IsText = true;
            productInfosCfg.IsTextBox = true;
            productInfosCfg.CanWrite = true;
            productInfosCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Besides the BMS, the builder receives bms.SystemCfgs[7].Configs[0]
                        // directly. That index matches this page at position 7 and its only entry.
                        var sendPack = commLink.SetPACKProductInformation(bms, bms.SystemCfgs[7].Configs[0]);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            productSP.Configs.Add(productInfosCfg);
            sysPacks.Add(productSP);
            #endregion

            #region IP参数
            // IP page, position 8. It holds a check box followed by address and port text entries,
            // with one Read and one Write for the whole pack.
            SystemSettingPack ipSystem = new SystemSettingPack(BmsInstance);
            ipSystem.Title = ResourceManager.Current.GetStringResourceByKey("IPPara");
            SystemConfig commOrUpdateCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CommOrUpdate"), 0, BmsInstance);
            commOrUpdateCfg.SetItemSource(5, 1, 100);
            commOrUpdateCfg.IsCheckBox = true;
            SystemConfig ipAddrCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("IPAddr"), 0, BmsInstance);
            ipAddrCfg.IsTextBox = true;
            ipAddrCfg.IsText = true;
            SystemConfig ipPortCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Port"), 0, BmsInstance);
            ipPortCfg.IsTextBox = true;
            ipPortCfg.IsText = true;
            ipSystem.Configs.Add(commOrUpdateCfg);
            ipSystem.Configs.Add(ipAddrCfg);
            ipSystem.Configs.Add(ipPortCfg);
            ipSystem.HasRead = true;
            ipSystem.HasWrite = true;
            ipSystem.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // One write request covers all three entries; SetIPParameter takes their
                        // values from the BMS object.
                        var sendPack = commLink.SetIPParameter(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            ipSystem.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read sends only the address, through GetIPParameter.
                        var sendPack = commLink.GetIPParameter(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sysPacks.Add(ipSystem);
            #endregion

            #region 发送间隔
            // Send-interval page, position 9. Its three entries have no commands of their own;
            // pack-level Read and Write cover them together.
            SystemSettingPack sampleIntervalSP = new SystemSettingPack(BmsInstance);
            sampleIntervalSP.Title = ResourceManager.Current.GetStringResourceByKey("SendIntervalOfBoard");
            // These three titles are literal strings passed straight to the constructor, not
            // looked up through ResourceManager like the other titles.
            SystemConfig sportCfg = new SystemConfig("Sport_HZ", 0, BmsInstance);
            sportCfg.IsTextBox = true;
            SystemConfig staticCfg = new SystemConfig("Static_HZ", 0, BmsInstance);
            staticCfg.IsTextBox = true;
            SystemConfig idleCfg = new SystemConfig("Idle_HZ", 0, BmsInstance);
            idleCfg.IsTextBox = true;
            sampleIntervalSP.Configs.Add(sportCfg);
            sampleIntervalSP.Configs.Add(staticCfg);
            sampleIntervalSP.Configs.Add(idleCfg);
            sampleIntervalSP.HasRead = true;
            sampleIntervalSP.HasWrite = true;
            sampleIntervalSP.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // All three interval values go out in one request built by
                        // SetSendIntervalOfBoard from the BMS.
                        var sendPack = commLink.SetSendIntervalOfBoard(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sampleIntervalSP.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read asks for all three intervals with just the address, through
                        // GetSendIntervalOfBoard.
                        var sendPack = commLink.GetSendIntervalOfBoard(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            sysPacks.Add(sampleIntervalSP);
            #endregion

            #region 卫星数量
            // Satellite-count page, position 10. The page title and the entry use the same
            // resource key, and the entry has Read only, so nothing here writes the value.
            SystemSettingPack sampleCountSP = new SystemSettingPack(BmsInstance);
            sampleCountSP.Title = ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard");

            SystemConfig sampleConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SatelliteNumOfBoard"), 0, BmsInstance);
            sampleConfig.IsTextBox = true;
            sampleConfig.CanRead = true;
            sampleConfig.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Only the address is sent, through GetSatelliteNumOfBoard.
                        var sendPack = commLink.GetSatelliteNumOfBoard(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            sampleCountSP.Configs.Add(sampleConfig);
            sysPacks.Add(sampleCountSP);
            #endregion

            #region 里程
            // Mileage page, position 11. Its single entry carries both Read and Write; as on the
            // satellite page, the title and entry share one resource key.
            SystemSettingPack mileageSP = new SystemSettingPack(BmsInstance);
            mileageSP.Title = ResourceManager.Current.GetStringResourceByKey("Mileage");

            SystemConfig mileageConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mileage"), 0, BmsInstance);
            mileageConfig.IsTextBox = true;
            mileageConfig.CanRead = true;
            mileageConfig.Read =new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read sends only the address, through GetMileage.
                        var sendPack = commLink.GetMileage(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            mileageConfig.CanWrite = true;
            mileageConfig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Write sends the whole BMS, from which SetMileage builds the request.
                        var sendPack = commLink.SetMileage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            mileageSP.Configs.Add(mileageConfig);
            sysPacks.Add(mileageSP);
            #endregion

            #region 云端KEY密钥
            // Cloud key page, position 12. It holds two text entries under one pack-level Read and
            // Write.
            SystemSettingPack cloudSystem = new SystemSettingPack(BmsInstance);
            cloudSystem.Title = ResourceManager.Current.GetStringResourceByKey("CloudKeyPassword");
            SystemConfig cloudKeyCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudKey"), 0, BmsInstance);
            cloudKeyCfg.IsTextBox = true;
            cloudKeyCfg.IsText = true;
            SystemConfig cloudPwsCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("CloudPassword"), 0, BmsInstance);
            cloudPwsCfg.IsTextBox = true;
            cloudPwsCfg.IsText = true;
            cloudSystem.Configs.Add(cloudKeyCfg);
            cloudSystem.Configs.Add(cloudPwsCfg);
            cloudSystem.HasRead = true;
            cloudSystem.HasWrite = true;
            cloudSystem.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Key and password go out in one request built by SetCloudKey from the
                        // BMS.
                        var sendPack = commLink.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cloudSystem.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The same pack object is enqueued twice, 1500 ms apart, all while polling
                        // is stopped. Polling resumes only after the second enqueue, so this read
                        // holds polling off for at least 1.5 s.
                        var sendPack = commLink.GetCloudKey(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        System.Threading.Thread.Sleep(1500);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            sysPacks.Add(cloudSystem);
            #endregion

            #region 小电流校准
            // Small-current calibration page, position 13. It is read-only: HasRead and Read are
            // set on the pack, but HasWrite and Write are not.
            SystemSettingPack smallCurrentCalibrat = new SystemSettingPack(BmsInstance);
            smallCurrentCalibrat.Title = ResourceManager.Current.GetStringResourceByKey("CalibrateSmallCurrent");
            SystemConfig smallCurrentChargeValue = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ChargeCurrent"), 0, BmsInstance);
            smallCurrentChargeValue.IsTextBox = true;
            SystemConfig smallCurrentBisChargeValue = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DisChargeCurrent"), 0, BmsInstance);
            smallCurrentBisChargeValue.IsTextBox = true;
            smallCurrentCalibrat.Configs.Add(smallCurrentChargeValue);
            smallCurrentCalibrat.Configs.Add(smallCurrentBisChargeValue);
            smallCurrentCalibrat.HasRead = true;
            smallCurrentCalibrat.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // A single read request, built by GetCalibrateSmallCurrent from the
                        // address, covers both the charge and discharge entries.
                        var sendPack = commLink.GetCalibrateSmallCurrent(bms.Adr);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sysPacks.Add(smallCurrentCalibrat);
            #endregion
            // Returns 14 pages. The positions used by index above (1, 6 and 7) hold only if this
            // order is kept.
            return sysPacks;
        }
    }
}
