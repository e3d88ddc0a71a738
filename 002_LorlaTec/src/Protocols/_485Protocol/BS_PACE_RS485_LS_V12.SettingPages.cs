/*
 * Builds this RS-485 protocol's system-settings page as an observable collection of titled groups,
 * each holding configuration entries whose calibrate, reset, read and write actions are
 * RelayCommands. Most actions resolve the BMS and task manager from BootStrapper, and usually the
 * CommunicationLink registered under the selected protocol name. When the BMS is connected, they
 * pause polling on a background task, queue one SendPack and resume polling. Most frames come from
 * CommunicationLink builders, while the two Ethernet writes pack their own payloads and frame them
 * with GenCommand under code 0xF2. Group add order matters, because the Ethernet writes index
 * BMS.SystemCfgs by position.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using System.Xml.Serialization.Advanced;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_RS485_LS_V12 : RS485Protocal
    {
        #region ========系统配置========

        /// <summary>
        /// Each call returns a new collection with fresh groups and fresh command objects, and
        /// nothing is cached. Groups are added in this order: voltage (position 0), current (1),
        /// cell count (2), start-up current (3), intermittent charge (4), capacity (5), cycle count
        /// (6), product info (7), Ethernet server (8), Ethernet client (9). The literal indices 8
        /// and 9 used by the Ethernet writes equal the last two positions.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<LorlaTec.Model.Setting.SystemSettingPack> GenSystemSettingPack()
        {
            var collection = new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();

            #region ========电压========

            // Each SystemSettingPack is one titled group whose rows are SystemConfig entries bound
            // to this.BmsInstance. A group only becomes part of the result at the collection.Add
            // that ends its block.
            var setPack = new SystemSettingPack(this.BmsInstance);
            setPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            //  基准电压
            var sysCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance);
            // IsTextBox and CanCalibration are flags on the entry; the calibrate action itself is
            // the RelayCommand assigned next.
            sysCfg.IsTextBox = true;
            sysCfg.CanCalibration = true;
            // Services are resolved on each click, not when the page is built, so a protocol
            // switch made after building is picked up through cmd.SelectedProtocolName. If the BMS
            // is not connected the click does nothing and shows no message.
            sysCfg.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                // The link is looked up by the selected protocol name, so the builder methods
                // called below belong to whichever CommunicationLink is registered under that
                // name.
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // The exchange runs on a thread-pool task so the command handler returns at
                    // once; any UI work started from inside it has to go through DispatcherHelper,
                    // as the Ethernet writes do.
                    Task.Factory.StartNew(() =>
                    {
                        // Polling is paused before the frame is queued. If StopPolling reports
                        // false the task returns with nothing queued, and ContinuePolling is not
                        // called on that path.
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        // Builders used for writes and calibrations take the whole BMS object, so
                        // they can draw on values held in its configs; the read builders further
                        // down take only bms.Adr.
                        SendPack pack = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        // Polling resumes only after Transfer_Enqueue, so the frame is already
                        // queued when polling restarts.
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack.Configs.Add(sysCfg);


            // Total-voltage calibration follows the same sequence as the reference voltage entry,
            // with CalibrationTotalVoltage building the frame.
            var sysCfg2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance);
            sysCfg2.IsTextBox = true;
            sysCfg2.CanCalibration = true;
            sysCfg2.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack.Configs.Add(sysCfg2);
            // The voltage group holds two entries and becomes position 0 of the collection.
            collection.Add(setPack);

            #endregion

            #region ========电流========

            // The current group becomes position 1 and holds the charge, zero and discharge
            // entries in that order.
            var setPack2 = new SystemSettingPack(this.BmsInstance);
            setPack2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            //  充电电流
            var sysCfg3 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance);
            sysCfg3.CanCalibration = true;
            sysCfg3.IsTextBox = true;
            // Charging-current calibration follows the same pause, enqueue and resume sequence,
            // using CalibrationChargingCurrent.
            sysCfg3.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Reset does not send a request of its own. It reuses the charging calibration builder
            // after first zeroing the entered charge value.
            sysCfg3.CanReset = true;
            sysCfg3.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        // The 0 is written into the entry found through BMS.SystemCfgIndex.Current
                        // and BMS.CurrentConfigIndex.Charge, not into sysCfg3 directly. The
                        // entered value is overwritten before the frame is built and is not
                        // restored afterwards.
                        bms.SystemCfgs[(int)BMS.SystemCfgIndex.Current].Configs[(int)BMS.CurrentConfigIndex.Charge].SetValue = 0;
                        SendPack pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack2.Configs.Add(sysCfg3);

            // 静置电流
            var sysCfg4 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance);
            sysCfg4.IsTextBox = true;
            sysCfg4.CanCalibration = true;
            // Zero-current calibration uses CurrentZeroCalibration and, unlike the charge and
            // discharge entries, has no reset action.
            sysCfg4.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack2.Configs.Add(sysCfg4);

            //  放电电流
            var sysCfg5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance);
            sysCfg5.CanCalibration = true;
            sysCfg5.IsTextBox = true;
            // Discharging-current calibration follows the same sequence, using
            // CalibrationDisChargingCurrent.
            sysCfg5.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            sysCfg5.CanReset = true;
            // Discharge reset mirrors the charge reset: it zeroes the value at
            // CurrentConfigIndex.DisCharge, then sends the discharge calibration frame.
            sysCfg5.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        bms.SystemCfgs[(int)BMS.SystemCfgIndex.Current].Configs[(int)BMS.CurrentConfigIndex.DisCharge].SetValue = 0;
                        SendPack pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack2.Configs.Add(sysCfg5);
            collection.Add(setPack2);
            #endregion

            #region ========参数配置========
            // The third group (position 2) holds a single cell-count entry, which is written with
            // SetNumberOfBattery and has no read action.
            var setPack3 = new SystemSettingPack(this.BmsInstance);
            setPack3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            //  电池串数配置
            var sysCfg6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance);
            sysCfg6.IsTextBox = true;
            sysCfg6.CanWrite = true;
            // Unlike the cycle-count write, this write does no range check on the entered count
            // before SetNumberOfBattery is called.
            sysCfg6.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack3.Configs.Add(sysCfg6);
            collection.Add(setPack3);

            // The start-up current group (position 3) pairs a numeric start-up current entry with
            // a checkbox entry.
            var setPack6 = new SystemSettingPack(this.BmsInstance);
            setPack6.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var sysCfg7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
            sysCfg7.SetItemSource(1, 1, 350);
            sysCfg7.CanWrite = true;
            sysCfg7.IsTextBox = true;
            sysCfg7.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;

                        // The write passes the full BMS to SetCurrentLimitParameters; the matching
                        // read passes only the address.
                        SendPack pack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            sysCfg7.CanRead = true;
            // The read command only queues ReadCurrentLimitParameters(bms.Adr) inside the usual
            // pause and resume. Nothing in this method processes the reply.
            sysCfg7.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.ReadCurrentLimitParameters(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack6.Configs.Add(sysCfg7);

            // This entry is built from a key string, a GlobalMaster text and 0, and is not bound
            // to this.BmsInstance. The write finds it again through GlobalMaster.GetSystemConfig
            // with the same key, so both strings must stay identical.
            var sysCfg8 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            sysCfg8.SetItemSource(5, 1, 100);
            // The entry is shown as a checkbox, and its boolean BValue chooses between the ON and
            // OFF control commands.
            sysCfg8.IsCheckBox = true;
            sysCfg8.CanWrite = true;
            // This write resolves no ConfigManager or CommunicationLink. Its frame comes from this
            // class's own ControlCommand, so the selected link plays no part.
            sysCfg8.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;

                        SendPack command;
                        // A checked entry sends CarrierPhaseSignalGearSwitchON to bms.Adr; any
                        // other state sends CarrierPhaseSignalGearSwitchOFF.
                        if (GlobalMaster.GetSystemConfig("0x99_0809").BValue == true)
                            command = ControlCommand(ControlCategory.CarrierPhaseSignalGearSwitchON, bms.Adr);
                        else
                            command = ControlCommand(ControlCategory.CarrierPhaseSignalGearSwitchOFF, bms.Adr);

                        taskManager.Transfer_Enqueue(command);
                        taskManager.ContinuePolling();
                    });
                }
            });
            sysCfg8.CanRead = true;
            // This read neither pauses polling nor queues a frame. It only sets DefaultStatus to
            // true on a background task, and only when the BMS is connected.
            sysCfg8.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            setPack6.Configs.Add(sysCfg8);
            collection.Add(setPack6);

            // The intermittent-charge group (position 4) holds one combo-box entry set up through
            // SetItemSource(75, 1, 96) and written with SetCapacityReleasePercentage.
            var setPack4 = new SystemSettingPack(this.BmsInstance);
            setPack4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            var sysCfg9 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BmsInstance);
            sysCfg9.IsComboBox = true;
            sysCfg9.SetItemSource(75, 1, 96);
            sysCfg9.CanWrite = true;
            sysCfg9.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack4.Configs.Add(sysCfg9);
            collection.Add(setPack4);


            #region ========SOC========

            // In the capacity group (position 5), the remaining, full and design capacity entries
            // have no actions of their own. HasRead and HasWrite put one read and one write on the
            // group, so a single request serves all three.
            var setPack5 = new SystemSettingPack(this.BmsInstance);
            setPack5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var sysCfg12 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance);
            sysCfg12.IsTextBox = true;

            setPack5.Configs.Add(sysCfg12);
            var sysCfg13 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance);
            sysCfg13.IsTextBox = true;

            setPack5.Configs.Add(sysCfg13);
            var sysCfg14 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance);
            sysCfg14.IsTextBox = true;

            setPack5.Configs.Add(sysCfg14);
            setPack5.HasRead = true;
            setPack5.HasWrite = true;
            // The group write builds its frame with SetPACKCapacityInfo from the BMS object; no
            // entry is validated here.
            setPack5.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // The group read queues GetPACKCapacityInfo(bms.Adr); the reply is not handled in this
            // method.
            setPack5.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.GetPACKCapacityInfo(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            collection.Add(setPack5);

            #endregion

            #region ========循环========

            // The cycle group (position 6) holds one counter entry.
            var setPack8 = new SystemSettingPack(this.BmsInstance);
            setPack8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var sysCfg24 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
            sysCfg24.SetItemSource(0, 1, 65535);
            sysCfg24.IsTextBox = true;
            sysCfg24.CanWrite = true;
            // Unlike the other writes, this one checks the entered value before resolving anything
            // else.
            sysCfg24.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The value is read through BMS.SystemCfgIndex.Loop and LoopCfgIndex.Loop, not
                // from sysCfg24 itself. Only values from 0 to 65534 go on; for example 70000 or -1
                // make the click do nothing, with no notice and polling left running.
                if (bms.SystemCfgs[(int)BMS.SystemCfgIndex.Loop].Configs[(int)BMS.LoopCfgIndex.Loop].SetValue < 65535 && bms.SystemCfgs[(int)BMS.SystemCfgIndex.Loop].Configs[(int)BMS.LoopCfgIndex.Loop].SetValue >= 0)
                {
                    ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            bool result = taskManager.StopPolling();
                            if (!result)
                                return;
                            SendPack pack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling();
                        });
                    }
                }
            });
            setPack8.Configs.Add(sysCfg24);
            collection.Add(setPack8);

            #endregion

            #region ========生产日期========

            // The product-information group (position 7) holds the BMS and pack text entries, each
            // with its own write action and no read.
            var setPack9 = new SystemSettingPack(this.BmsInstance);
            setPack9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var sysCfg25 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance);
            sysCfg25.IsText = true;
            sysCfg25.IsTextBox = true;
            sysCfg25.CanWrite = true;
            // The BMS information is written through SetBMSProductInformation(bms) using the usual
            // pause, enqueue and resume sequence.
            sysCfg25.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack9.Configs.Add(sysCfg25);
            var sysCfg26 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance);
            sysCfg26.IsText = true;
            sysCfg26.IsTextBox = true;
            sysCfg26.CanWrite = true;
            sysCfg26.CanWrite = true;
            // The pack information is written through SetPACKProductInformation(bms) in the same
            // way.
            sysCfg26.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack9.Configs.Add(sysCfg26);
            collection.Add(setPack9);

            #endregion


            #region ========以太网通讯模块========
            // The Ethernet server group is position 8, which the write reads back as
            // SystemCfgs[8]. Its six entries are added in the order IP, MAC, mask, gateway, DNS,
            // port, and that order is the Configs[0] to Configs[5] order the write relies on.
            var setPack10 = new SystemSettingPack(this.BmsInstance);
            setPack10.Title = ResourceManager.Current.GetStringResourceByKey("EthernetServer");
            var sysCfg27 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("LocalIP"), 0, this.BmsInstance);
            sysCfg27.IsText = true;
            sysCfg27.IsTextBox = true;
            setPack10.Configs.Add(sysCfg27);
            var sysCfg28 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MAC"), 0, this.BmsInstance);
            sysCfg28.IsText = true;
            // The MAC entry is disabled for editing, but the write still parses whatever string it
            // holds, so an unparsable stored MAC blocks the whole write.
            sysCfg28.IsEnable = false;
            sysCfg28.IsTextBox = true;
            setPack10.Configs.Add(sysCfg28);
            var sysCfg29 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Mask"), 0, this.BmsInstance);
            sysCfg29.IsText = true;
            sysCfg29.IsTextBox = true;
            setPack10.Configs.Add(sysCfg29);
            var sysCfg30 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Gateway"), 0, this.BmsInstance);
            sysCfg30.IsText = true;
            sysCfg30.IsTextBox = true;
            setPack10.Configs.Add(sysCfg30);
            var sysCfg31 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("DNS"), 0, this.BmsInstance);
            sysCfg31.IsText = true;
            sysCfg31.IsTextBox = true;
            setPack10.Configs.Add(sysCfg31);
            var sysCfg32 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("LocalPort"), 0, this.BmsInstance);
            sysCfg32.IsText = true;
            sysCfg32.IsTextBox = true;
            setPack10.Configs.Add(sysCfg32);
            setPack10.HasRead = true;
            // The server read queues GetSpecialPara(bms.Adr); the client group's read queues the
            // identical request.
            setPack10.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.GetSpecialPara(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack10.HasWrite = true;
            // This write assembles the server payload itself instead of calling a
            // CommunicationLink builder, then frames it with GenCommand.
            setPack10.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = new SendPack();
                        // The payload is 25 bytes: [0] = 0, [1..4] IP, [5..10] MAC, [11..14] mask,
                        // [15..18] gateway, [19..22] DNS, [23..24] port as high byte then low
                        // byte. The client write uses 1 in byte 0 and a 7-byte payload under the
                        // same request code.
                        byte[] txt = new byte[25];
                        txt[0] = 0;
                        // IsIPAddress returns null for text it rejects; otherwise its first four
                        // bytes are copied in order. If it returns 192, 168, 1, 10, bytes 1 to 4
                        // become 192, 168, 1, 10.
                        var ip = IsIPAddress(bms.SystemCfgs[8].Configs[0].SetStrValue);
                        if (ip == null)
                        {
                            // A rejected field stops the write. A warning notice is posted to the
                            // UI thread because this code runs on a pool thread, polling is
                            // resumed, and nothing is queued. Fields after the failing one are not
                            // examined.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            txt[1] = ip[0];
                            txt[2] = ip[1];
                            txt[3] = ip[2];
                            txt[4] = ip[3];
                        }

                        // The MAC comes from StringToByteArray. A null result shows the MAC
                        // notice; otherwise the first six bytes go to positions 5 to 10.
                        var mac = StringToByteArray(bms.SystemCfgs[8].Configs[1].SetStrValue);
                        if (mac == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("MACNotice"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            txt[5] = mac[0];
                            txt[6] = mac[1];
                            txt[7] = mac[2];
                            txt[8] = mac[3];
                            txt[9] = mac[4];
                            txt[10] = mac[5];
                        }


                        // Mask, gateway and DNS are all checked with IsIPAddress, and each failure
                        // shows the same IP notice text.
                        var mask = IsIPAddress(bms.SystemCfgs[8].Configs[2].SetStrValue);
                        if (mask == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            txt[11] = mask[0];
                            txt[12] = mask[1];
                            txt[13] = mask[2];
                            txt[14] = mask[3];
                        }




                        var gateway = IsIPAddress(bms.SystemCfgs[8].Configs[3].SetStrValue);
                        if (gateway == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            txt[15] = gateway[0];
                            txt[16] = gateway[1];
                            txt[17] = gateway[2];
                            txt[18] = gateway[3];
                        }


                        var dns = IsIPAddress(bms.SystemCfgs[8].Configs[4].SetStrValue);
                        if (dns == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            txt[19] = dns[0];
                            txt[20] = dns[1];
                            txt[21] = dns[2];
                            txt[22] = dns[3];
                        }

                        // Port text that is not a number resumes polling and sends nothing. Only
                        // the low 16 bits are sent: 8080 gives 0x1F, 0x90.
                        int port;
                        if (!int.TryParse(bms.SystemCfgs[8].Configs[5].SetStrValue, out port))
                        {
                            taskManager.ContinuePolling();
                            return;
                        }
                        txt[23] = (byte)(port >> 8);
                        txt[24] = (byte)(port);

                        // The request code comes from the private BusinessCommand enum. GenCommand
                        // frames the payload with bms.Adr and that code, and the same code is
                        // stored in pack.Cmd.
                        byte cmdHex = (byte)BusinessCommand.SpecialParameters;
                        byte[] headPack = GenCommand(txt, bms.Adr, cmdHex);
                        pack.Command = headPack;
                        pack.Cmd = cmdHex;
                        // As in the builder-based writes, the frame is queued before
                        // ContinuePolling runs.
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            collection.Add(setPack10);
            #endregion

            #region ========以太网客户端模块========
            // The Ethernet client group is position 9, which the write reads back as
            // SystemCfgs[9]. The remote IP is Configs[0] and the remote port is Configs[1],
            // following the add order.
            var setPack11 = new SystemSettingPack(this.BmsInstance);
            setPack11.Title = ResourceManager.Current.GetStringResourceByKey("EthernetClient");
            var sysCfg33 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("RemoteIP"), 0, this.BmsInstance);
            sysCfg33.IsText = true;
            sysCfg33.IsTextBox = true;
            setPack11.Configs.Add(sysCfg33);
            var sysCfg34 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("RemotePort"), 0, this.BmsInstance);
            sysCfg34.IsText = true;
            sysCfg34.IsTextBox = true;
            setPack11.Configs.Add(sysCfg34);
            setPack11.HasRead = true;
            // The client read sends the same GetSpecialPara request as the server group's read.
            setPack11.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = link.GetSpecialPara(bms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            setPack11.HasWrite = true;
            setPack11.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager cmd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        bool result = taskManager.StopPolling();
                        if (!result)
                            return;
                        SendPack pack = new SendPack();
                        // The client payload is 7 bytes: [0] = 1, [1..4] remote IP, [5..6] port as
                        // high byte then low byte. For example, if IsIPAddress returns 10, 0, 0, 5
                        // and the port is 502 (0x01F6), the payload is 01 0A 00 00 05 01 F6.
                        byte[] txt = new byte[7];
                        txt[0] = 1;
                        var ip = IsIPAddress(bms.SystemCfgs[9].Configs[0].SetStrValue);
                        // A rejected remote IP shows the IP notice on the UI thread, resumes
                        // polling and queues nothing.
                        if (ip == null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("IPNotice"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                            });
                            taskManager.ContinuePolling();
                            return;
                        }
                        else
                        {
                            txt[1] = ip[0];
                            txt[2] = ip[1];
                            txt[3] = ip[2];
                            txt[4] = ip[3];
                        }

                        // As with the server port, bad text resumes polling and sends nothing, and only
                        // 16 bits are kept.
                        int port;
                        if (!int.TryParse(bms.SystemCfgs[9].Configs[1].SetStrValue, out port))
                        {
                            taskManager.ContinuePolling();
                            return;
                        }
                        txt[5] = (byte)(port >> 8);
                        txt[6] = (byte)(port);

                        // The frame is built as in the server write: GenCommand with bms.Adr and
                        // 0xF2, with the code copied to pack.Cmd.
                        byte cmdHex = (byte)BusinessCommand.SpecialParameters;
                        byte[] headPack = GenCommand(txt, bms.Adr, cmdHex);
                        pack.Command = headPack;
                        pack.Cmd = cmdHex;
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            collection.Add(setPack11);
            #endregion

            #endregion

            // The group positions stated above are fixed only by the add order in this method, so
            // inserting or moving a group shifts them.
            return collection;
        }

        #endregion

        /// <summary>
        /// Request codes of this protocol's own frames: 0xF2 writes the special (network) parameters, as in
        /// BS_PACE_RS485_LS_V11.
        /// </summary>
        private enum BusinessCommand : byte
        {
            /// <summary>
            /// The value is cast to byte in both Ethernet writes, passed to GenCommand and stored
            /// in SendPack.Cmd.
            /// </summary>
            SpecialParameters = 0xF2,
        }
    }
}
