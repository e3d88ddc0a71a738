/*
 * Builds the settings page for this RS232 battery-management protocol as an ordered collection of
 * setting packs. Each pack holds configuration entries that the UI shows as text boxes, combo
 * boxes or check boxes, along with Calibration, Reset, Read and Write commands. Nearly every
 * command follows one path. When it is invoked, it resolves the BMS, the configuration manager,
 * the task manager and the communication link registered under the selected protocol name. It does
 * nothing unless the BMS is connected; otherwise, on a background task, it stops polling, enqueues
 * one SendPack built by the link, and resumes polling. Two reset handlers and the cycle-count
 * write pick entries from bms.SystemCfgs by position, and those positions line up with the order
 * in which packs and entries are added here. The gear-limit entry differs: it is keyed by a
 * string, labelled through GlobalMaster, and sends a control command built by this class rather
 * than by the link.
 */
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.Service;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Interface;
using LorlaTec.Common;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// BMS协议类
    /// </summary>
    public partial class TALREBEX_232_BP_KX_V10 : RS232Protocal
    {

        /// <summary>
        /// Creates a new collection on every call and fills it with eight packs in a fixed order:
        /// voltage, current, BMS count, start-up current, intermittent charge, capacity, cycle
        /// count and product information. Every entry except the gear-limit one is built with 0 and
        /// the current BmsInstance. The command lambdas are only stored here; none of them runs
        /// until the UI invokes it.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The order of the Add calls into this collection fixes each pack's position: voltage
            // 0, current 1, BMS count 2, start-up current 3, intermittent charge 4, capacity 5,
            // cycle count 6, product information 7. The reset and cycle-count handlers below read
            // positions 1 and 6.
            var allSettingPack = new ObservableCollection<SystemSettingPack>();

            //Begin Voltage
            SystemSettingPack volt = new SystemSettingPack(BmsInstance);
            // Titles and labels are looked up by resource key at the moment this method runs, so
            // the page carries whatever text the resources held when it was built.
            volt.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig vlotCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            vlotCfg.IsTextBox = true;
            vlotCfg.CanCalibration = true;
            // Services are resolved inside the lambda rather than captured when the page is built.
            // Because the link is looked up by cfg.SelectedProtocolName on each invocation, the
            // command uses whichever link is registered under the protocol name selected at click
            // time.
            vlotCfg.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                // When the BMS is not connected, the command returns without queuing anything and
                // without any message.
                if (bms.IsConnect)
                {
                    // The work runs on a thread-pool task, so the command returns to its caller at
                    // once. The task is not awaited, so its result and any exception it throws do
                    // not come back to the code that invoked the command.
                    Task.Factory.StartNew(() =>
                    {
                        // The frame is queued only after StopPolling reports success. On failure
                        // the task exits without queuing and without calling ContinuePolling.
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.CalibrationReferenceVoltage(bms);
                        tManager.Transfer_Enqueue(cmd);
                        // ContinuePolling is called straight after enqueueing, not after any
                        // reply. The stop, enqueue, continue sequence repeats in every handler on
                        // this page that sends a frame.
                        tManager.ContinuePolling();
                    });
                }
            });
            // Within the voltage pack, the base-voltage entry sits at position 0 and total voltage
            // at position 1.
            volt.Configs.Add(vlotCfg);

            SystemConfig totCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            totCfg.IsTextBox = true;
            totCfg.CanCalibration = true;
            // This handler is the same as the base-voltage one; only the link method differs, here
            // CalibrationTotalVoltage.
            totCfg.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.CalibrationTotalVoltage(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });

            volt.Configs.Add(totCfg);

            allSettingPack.Add(volt);
            //End Voltage

            //Begin Currrent
            SystemSettingPack cur = new SystemSettingPack(BmsInstance);
            cur.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig chrCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            chrCfg.CanCalibration = true;
            chrCfg.IsTextBox = true;
            // Charge current is the first entry of the current pack, at position 0. The reset
            // handler below depends on that position.
            chrCfg.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.CalibrationChargingCurrent(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            // Reset reuses the CalibrationChargingCurrent frame. Its only difference from
            // Calibration is that it writes 0 into a setting first.
            chrCfg.CanReset = true;
            chrCfg.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // Position 1 is the current pack, the second pack added, and Configs[0] is
                        // its charge-current entry. Zeroing SetValue before the link builds its
                        // frame is what separates Reset from Calibration. If another pack were
                        // added before the current pack, or another entry before charge current,
                        // this line would zero a different setting.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack cmd = link.CalibrationChargingCurrent(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            cur.Configs.Add(chrCfg);

            // Zero current has Calibration but no Reset. Because it is added between charge and
            // discharge, the discharge entry lands at position 2.
            SystemConfig zCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            zCfg.IsTextBox = true;
            zCfg.CanCalibration = true;
            zCfg.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // The frame comes from CurrentZeroCalibration. The pause-send-resume
                        // sequence is the same as for the other calibrations.
                        SendPack cmd = link.CurrentZeroCalibration(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            cur.Configs.Add(zCfg);

            // Discharge current is the third entry of the current pack, at position 2. Its
            // Calibration and Reset pair mirrors the charge-current pair.
            SystemConfig disCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            disCfg.CanCalibration = true;
            disCfg.IsTextBox = true;
            disCfg.Calibration = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            disCfg.CanReset = true;
            disCfg.Reset = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // Configs[2] reaches the discharge entry only because zero current sits at
                        // position 1. Moving zCfg after disCfg would make this reset zero the
                        // zero-current entry instead.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack cmd = link.CalibrationDisChargingCurrent(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            cur.Configs.Add(disCfg);

            allSettingPack.Add(cur);
            //End Currrent

            //Begin BMS
            SystemSettingPack bmsNumSet = new SystemSettingPack(BmsInstance);
            bmsNumSet.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // The battery-count entry has Write only and no Read. The frame is built by
            // SetNumberOfBattery from the whole bms object.
            SystemConfig battNumCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            battNumCfg.IsTextBox = true;
            battNumCfg.CanWrite = true;
            battNumCfg.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.SetNumberOfBattery(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            bmsNumSet.Configs.Add(battNumCfg);

            allSettingPack.Add(bmsNumSet);
            //End BMS

            //Begin Current
            SystemSettingPack curLimit = new SystemSettingPack(BmsInstance);
            curLimit.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig curTiemLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // SetItemSource is applied here even though the entry is shown as a text box rather
            // than a combo box. It uses the same three-argument form as the combo-box and
            // cycle-count entries further down.
            curTiemLimit.SetItemSource(1, 1, 350);
            curTiemLimit.CanWrite = true;
            curTiemLimit.IsTextBox = true;
            curTiemLimit.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.SetCurrentLimitParameters(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            curTiemLimit.CanRead = true;
            // Read handlers pass bms.SelectPack to the link, while write handlers pass the whole
            // bms. This read asks ReadCurrentLimitParameters for the selected pack only.
            curTiemLimit.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            curLimit.Configs.Add(curTiemLimit);

            // Unlike the other entries, this one is built with the string key "0x99_0809" first, a
            // label from GlobalMaster instead of ResourceManager, and no BmsInstance. The Write
            // handler finds it again through GlobalMaster.GetSystemConfig with the same key, so
            // the two literals must stay identical.
            SystemConfig curGearLimit = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            curGearLimit.SetItemSource(5, 1, 100);
            curGearLimit.IsCheckBox = true;
            curGearLimit.CanWrite = true;
            // Only the BMS and the task manager are resolved here. The frame comes from this
            // class's own ControlCommand rather than from a link, so the selected protocol name
            // plays no part.
            curGearLimit.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();                
                var tManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // The check-box state picks the control: BValue true sends
                        // ControlCategory.WindOn and false sends WindOff, both addressed to
                        // bms.SelectPack. BValue is read inside the task, so it is the state when
                        // the task runs, not when the user clicked.
                        SendPack cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.WindOn : ControlCategory.WindOff, bms.SelectPack);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            curGearLimit.CanRead = true;
            // This Read sends no frame and never touches polling. When connected, its only effect
            // is setting DefaultStatus to true from a background task; when disconnected, it does
            // nothing.
            curGearLimit.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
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
            curLimit.Configs.Add(curGearLimit);

            allSettingPack.Add(curLimit);
            //End Current

            //Begin Charge SOC
            SystemSettingPack socChgSet = new SystemSettingPack(BmsInstance);
            socChgSet.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // Intermittent charge is the only entry on this page shown as a combo box. Its choices
            // come from SetItemSource, and the selection is sent through
            // SetCapacityReleasePercentage.
            SystemConfig socChgLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            socChgLimit.IsComboBox = true;
            socChgLimit.SetItemSource(75, 1, 96);
            socChgLimit.CanWrite = true;
            socChgLimit.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        SendPack cmd = link.SetCapacityReleasePercentage(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            socChgSet.Configs.Add(socChgLimit);

            allSettingPack.Add(socChgSet);
            //End Charge SOC
            
            //Begin Electricity
            SystemSettingPack Elec = new SystemSettingPack(BmsInstance);
            Elec.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            // The three capacity entries have no commands of their own. HasRead and HasWrite put
            // Read and Write on the pack instead, so one command covers all three.
            SystemConfig clCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            clCap.IsTextBox = true;
            Elec.Configs.Add(clCap);
            SystemConfig cfCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            cfCap.IsTextBox = true;
            Elec.Configs.Add(cfCap);
            SystemConfig rmCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            rmCap.IsTextBox = true;
            Elec.Configs.Add(rmCap);
            Elec.HasRead = true;
            Elec.HasWrite = true;
            Elec.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // One SetPACKCapacityInfo frame is built for the whole pack write. There
                        // is no per-entry write for the remaining, full or design capacity
                        // entries.
                        SendPack cmd = link.SetPACKCapacityInfo(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            Elec.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // The capacity read targets bms.SelectPack through GetPACKCapacityInfo,
                        // matching the other reads that address the selected pack.
                        SendPack cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            allSettingPack.Add(Elec);
            //End Electricity

            //Begin Circle
            SystemSettingPack Circl = new SystemSettingPack(BmsInstance);
            Circl.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig circ = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // Circl is the seventh pack added, at position 6, and circ is its only entry, at
            // position 0. The Write guard below reaches it through those two positions.
            circ.SetItemSource(0, 1, 65535);
            circ.IsTextBox = true;
            circ.CanWrite = true;
            circ.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // The range check runs before the connection check and before any service other
                // than the BMS is resolved. A value of 1200 passes. A value of 65535 or -1 is
                // dropped with no frame and no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var cfg = BootStrapper.Resolve<ConfigManager>();
                    var tManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!tManager.StopPolling())
                            {
                                return;
                            }
                            // SetNumberOfCharges builds the frame from the whole bms object, after
                            // the range check above has already passed.
                            SendPack cmd = link.SetNumberOfCharges(bms);
                            tManager.Transfer_Enqueue(cmd);
                            tManager.ContinuePolling();
                        });
                    }
                }
            });
            Circl.Configs.Add(circ);
            allSettingPack.Add(Circl);
            //End Circle

            //Begin 产品信息写入
            SystemSettingPack prdInfo = new SystemSettingPack(BmsInstance);
            prdInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            SystemConfig bmsInfoWrite = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            // IsText is set together with IsTextBox only on the two product-information entries;
            // no other entry on this page sets it.
            bmsInfoWrite.IsText = true;
            bmsInfoWrite.IsTextBox = true;
            bmsInfoWrite.CanWrite = true;
            bmsInfoWrite.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // The BMS product information goes out through SetBMSProductInformation in
                        // its own pause-send-resume cycle.
                        SendPack cmd = link.SetBMSProductInformation(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            prdInfo.Configs.Add(bmsInfoWrite);

            SystemConfig paceInfoWrite = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            paceInfoWrite.IsText = true;
            paceInfoWrite.IsTextBox = true;
            paceInfoWrite.CanWrite = true;
            paceInfoWrite.CanWrite = true;
            paceInfoWrite.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cfg = BootStrapper.Resolve<ConfigManager>();
                var tManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!tManager.StopPolling())
                        {
                            return;
                        }
                        // This write is independent of the BMS product-information write. Each
                        // queues one frame in its own cycle, so invoking both queues two frames.
                        SendPack cmd = link.SetPACKProductInformation(bms);
                        tManager.Transfer_Enqueue(cmd);
                        tManager.ContinuePolling();
                    });
                }
            });
            prdInfo.Configs.Add(paceInfoWrite);
            // Product information is the last pack, at position 7. Appending new packs after it
            // leaves positions 1 and 6, used by the reset and cycle-count handlers, unchanged.
            allSettingPack.Add(prdInfo);
            //End 产品信息写入
            return allSettingPack;
        }
    }
}
