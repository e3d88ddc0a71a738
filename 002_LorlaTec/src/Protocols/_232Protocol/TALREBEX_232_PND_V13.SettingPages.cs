/*
 * Builds the settings pages this RS232 protocol shows, as an ordered collection of
 * SystemSettingPack groups that each hold SystemConfig items. Every read, write, calibrate and
 * reset action is a RelayCommand that resolves its services when clicked. When the BMS is
 * connected, the action runs on a background task that stops polling, queues one SendPack and
 * resumes polling. The frame comes from the resolved CommunicationLink or is built here with
 * GenCommand and GenB35CMD. Many commands read values back through bms.SystemCfgs[n].Configs[m],
 * and those indices match the order in which packs and items are added below.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PND_V13 : RS232Protocal
    {
        /// <summary>
        /// Creates a new collection on each call, so the commands belong to that call's pages. The
        /// add order of packs (0 voltage, 1 current, 2 battery count, 3 start-up current, 4
        /// intermittent charge, 5 capacity, 6 cycles, 7 product info, 8 module info, 9 module SN,
        /// 10 Bluetooth, 11 SSID, 12 SOC thresholds) is the index that SystemCfgs lookups rely on.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Insertion order is both display order and the index scheme used by later commands,
            // so inserting a pack ahead of another shifts every hard-coded SystemCfgs index after
            // it.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

            // Pack index 0; its two items are calibration-only and have no read or write command.
            SystemSettingPack pack = new SystemSettingPack(BmsInstance);
            pack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Starts at 0 and is bound to BmsInstance, which the link later reads when it builds
            // the calibration frame.
            SystemConfig bVol = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0d, BmsInstance);
            bVol.IsTextBox = true;
            bVol.CanCalibration = true;
            // Resolves the BMS, ConfigManager, TaskManager and the CommunicationLink registered
            // under the currently selected protocol name at click time, not when the page is
            // built. When the BMS is not connected, the command does nothing and gives no notice.
            bVol.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    // Runs off the UI thread so that stopping polling and queuing the frame do not
                    // block the window.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the task returns without sending and
                        // without calling ContinuePolling. Every StopPolling that succeeds in this
                        // method is paired with a ContinuePolling.
                        if (!taskManager.StopPolling(true))
                            return;
                        // The link builds the frame from the BMS state, including the value typed
                        // into this item.
                        SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                        // The frame is queued while polling is stopped; polling resumes
                        // immediately after queuing.
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(bVol);

            // Second item of pack 0; it follows the base-voltage pattern but asks the link for the
            // total-voltage calibration frame.
            SystemConfig tVol = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0d, BmsInstance);
            tVol.IsTextBox = true;
            tVol.CanCalibration = true;
            tVol.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            pack.Configs.Add(tVol);
            systemSettingPacks.Add(pack);

            // Pack index 1. Its item order (charge current 0, zero current 1, discharge current 2)
            // is what the Reset commands below index into.
            SystemSettingPack settingPack = new SystemSettingPack(BmsInstance);
            settingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            SystemConfig cCur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0d, BmsInstance);
            cCur.CanCalibration = true;
            cCur.IsTextBox = true;
            // Sends the charge-current calibration frame built from the value currently entered
            // for this item.
            cCur.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cCur.CanReset = true;
            // Reset reuses the charge calibration frame after forcing this item's entered value to
            // zero, so it is a calibration with 0 and it overwrites whatever the user typed.
            cCur.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager psw = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(psw.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // SystemCfgs[1].Configs[0] is this same charge-current item: pack 1, first
                        // item. The zero must be set before the link builds the frame, because the
                        // frame is built from this value.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack sendPack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            settingPack.Configs.Add(cCur);

            // Middle item of pack 1 (Configs[1]); it uses a separate zero-current calibration
            // frame and has no reset.
            SystemConfig zeroCur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0d, BmsInstance);
            zeroCur.IsTextBox = true;
            zeroCur.CanCalibration = true;
            zeroCur.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager pwd = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(pwd.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            settingPack.Configs.Add(zeroCur);

            SystemConfig dCur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0d, BmsInstance);
            dCur.CanCalibration = true;
            dCur.IsTextBox = true;
            // Sends the discharge calibration frame built from the value currently entered for
            // this item.
            dCur.Calibration = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            dCur.CanReset = true;
            // Same reset scheme as charge current, applied to the discharge item.
            dCur.Reset = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager soc = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(soc.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Configs[2] is the discharge item, because zero current sits between it
                        // and charge current.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            settingPack.Configs.Add(dCur);
            systemSettingPacks.Add(settingPack);

            // Pack index 2, with one writable item and no read command, so the shown value is
            // whatever the item holds.
            SystemSettingPack hwPack = new SystemSettingPack(BmsInstance);
            hwPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig hwConfig = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            hwConfig.IsTextBox = true;
            hwConfig.CanWrite = true;
            // Write only; the link builds the battery-count frame from the BMS state.
            hwConfig.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager tcs = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(tcs.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            hwPack.Configs.Add(hwConfig);
            systemSettingPacks.Add(hwPack);

            // Pack index 3, holding the start-up current item and the current-limit gear checkbox.
            SystemSettingPack sPack = new SystemSettingPack(BmsInstance);
            sPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startUpCur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            startUpCur.SetItemSource(1, 1, 350);
            startUpCur.CanWrite = true;
            startUpCur.IsTextBox = true;
            // Write passes the whole BMS to the link.
            startUpCur.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            startUpCur.CanRead = true;
            // Read passes only bms.SelectPack, so the request targets the selected pack.
            startUpCur.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager acin = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(acin.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            sPack.Configs.Add(startUpCur);

            // Built with a different constructor that takes a string key and a GlobalMaster
            // resource instead of BmsInstance. The Write command below finds this item again
            // through that key.
            SystemConfig limitGear = new SystemConfig("0x99_0809", LorlaTec.Common.GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            limitGear.SetItemSource(5, 1, 100);
            // The checkbox state is what the write command turns into one of two control
            // categories.
            limitGear.IsCheckBox = true;
            limitGear.CanWrite = true;
            // Resolves no ConfigManager or link, because the frame comes from this protocol's own
            // ControlCommand.
            limitGear.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Looks the item up by its key instead of capturing limitGear. BValue true
                        // sends ControlCategory.去掉限电流档位配置 and false sends
                        // ControlCategory.限制电流档位配置, in both cases for the selected pack.
                        SendPack sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.去掉限电流档位配置 : ControlCategory.限制电流档位配置, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            limitGear.CanRead = true;
            // Read sends nothing and does not touch polling. When connected, it only sets
            // DefaultStatus to true on a background task.
            limitGear.Read = new RelayCommand(() =>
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
            sPack.Configs.Add(limitGear);
            systemSettingPacks.Add(sPack);

            // Pack index 4; a combo box whose choices come from SetItemSource(75, 1, 96).
            SystemSettingPack iPack = new SystemSettingPack(BmsInstance);
            iPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig iLimitCfg = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            iLimitCfg.IsComboBox = true;
            iLimitCfg.SetItemSource(75, 1, 96);
            iLimitCfg.CanWrite = true;
            // Write only; the link builds the capacity-release percentage frame from the BMS
            // state.
            iLimitCfg.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            iPack.Configs.Add(iLimitCfg);
            systemSettingPacks.Add(iPack);

            // Pack index 5, with three text-box items and no item-level commands. Read and Write
            // are set on the pack itself, and HasRead and HasWrite enable them.
            SystemSettingPack elPack = new SystemSettingPack(BmsInstance);
            elPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig rUse = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            rUse.IsTextBox = true;
            elPack.Configs.Add(rUse);
            SystemConfig fullElec = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            fullElec.IsTextBox = true;
            elPack.Configs.Add(fullElec);
            SystemConfig dElec = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            dElec.IsTextBox = true;
            elPack.Configs.Add(dElec);
            elPack.HasRead = true;
            elPack.HasWrite = true;
            // The link builds the PACK capacity write from the whole BMS.
            elPack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Reads the capacity info for the selected pack only.
            elPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(elPack);

            // Pack index 6, with a single item: the cycle count.
            SystemSettingPack cPack = new SystemSettingPack(BmsInstance);
            cPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig cCs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cCs.SetItemSource(0, 1, 65535);
            cCs.IsTextBox = true;
            cCs.CanWrite = true;
            cCs.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // The check runs on the UI thread before the connection check. Only values from 0
                // through 65534 pass; for example, 65535 or -1 returns without any message, and
                // nothing is sent.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager acin = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(acin.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;
                            // The link reads the count from the BMS state. The range check above
                            // used SystemCfgs[6].Configs[0], which is this item.
                            SendPack sendPack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            cPack.Configs.Add(cCs);
            systemSettingPacks.Add(cPack);

            // Pack index 7. Both items are marked IsText, so they carry strings.
            SystemSettingPack proPack = new SystemSettingPack(BmsInstance);
            proPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            //BMS产品信息
            SystemConfig bmsProInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            bmsProInfo.IsText = true;
            bmsProInfo.IsTextBox = true;
            bmsProInfo.CanWrite = true;
            // Write only; the link builds the BMS product-information frame from the BMS state.
            bmsProInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            proPack.Configs.Add(bmsProInfo);

            SystemConfig packProInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            packProInfo.IsText = true;
            packProInfo.IsTextBox = true;
            packProInfo.CanWrite = true;
            packProInfo.CanWrite = true;
            // Write only; the link builds the PACK product-information frame from the BMS state.
            packProInfo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            proPack.Configs.Add(packProInfo);
            systemSettingPacks.Add(proPack);

            ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
            // Pack index 8, hidden. Item order: 0 module state, 1 MAC, 2 firmware, 3 license, 4
            // rssi, 5 ssid, 6 password. The database insert below relies on this order.
            SystemSettingPack modelTestPack = new SystemSettingPack(BmsInstance);
            modelTestPack.IsHide = true;
            modelTestPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

            SystemConfig b35ModuleCurrentState = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            b35ModuleCurrentState.IsText = true;
            b35ModuleCurrentState.IsTextBox = true;
            modelTestPack.Configs.Add(b35ModuleCurrentState);

            SystemConfig makAddr = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            makAddr.IsText = true;
            makAddr.IsTextBox = true;
            modelTestPack.Configs.Add(makAddr);

            SystemConfig fnVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            fnVersion.IsText = true;
            fnVersion.IsTextBox = true;
            modelTestPack.Configs.Add(fnVersion);

            // The last four items use literal titles instead of resource lookups.
            SystemConfig license = new SystemConfig("license", 0, BmsInstance);
            license.IsText = true;
            license.IsTextBox = true;
            modelTestPack.Configs.Add(license);

            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            modelTestPack.Configs.Add(rssi);

            SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance);
            ssid.IsText = true;
            ssid.IsTextBox = true;
            modelTestPack.Configs.Add(ssid);

            SystemConfig password = new SystemConfig("password", 0, BmsInstance);
            password.IsText = true;
            password.IsTextBox = true;
            modelTestPack.Configs.Add(password);

            modelTestPack.HasRead = true;
            modelTestPack.HasWrite = true;
            // Reads the module fields from the selected pack through GetSpecialPara.
            modelTestPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Write does not talk to the device. It runs on the UI thread, with no connection
            // check and no polling stop, and stores the currently shown values in a local SQLite
            // table.
            modelTestPack.Write = new RelayCommand(() =>
            {
                System.Text.StringBuilder createCmd = new System.Text.StringBuilder();
                // The table is created on the first write and left alone afterwards because of IF
                // NOT EXISTS, so each write issues this statement before the insert.
                createCmd.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                createCmd.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                createCmd.AppendLine("`date_time` DATE NOT NULL,");
                createCmd.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                createCmd.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                createCmd.AppendLine("`License` VARCHAR(80) NOT NULL,");
                createCmd.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                createCmd.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                createCmd.AppendLine("`Password` VARCHAR(80) NOT NULL");
                createCmd.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(createCmd.ToString());

                StringBuilder insertCmd = new StringBuilder();
                insertCmd.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // Local time in a sortable text form such as 2000-01-31 13:05:09, stored in the
                // DATE column.
                insertCmd.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // The values come from BmsInstance, not a resolved BMS, and are spliced into the
                // SQL text. A null becomes an empty string, which keeps the NOT NULL columns
                // satisfied. Single quotes are doubled, so ab'c is stored as 'ab''c'. Configs[1]
                // through [6] map to MacAddress, FirmwareVersion, License, rssi, ssid and
                // Password.
                insertCmd.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                insertCmd.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                insertCmd.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                insertCmd.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                insertCmd.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue ?? string.Empty).Replace("'", "''")}',");
                insertCmd.AppendLine($"'{(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue ?? string.Empty).Replace("'", "''")}'");
                insertCmd.AppendLine(");");
                // A positive result counts as success; zero or a negative result shows the Fault
                // notice.
                int iResult = SQLiteHelper.ExecuteNonQuery(insertCmd.ToString());
                if (iResult > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            });

            systemSettingPacks.Add(modelTestPack);

            // Pack index 9, hidden, with one text item holding the module SN.
            SystemSettingPack cloudKeyPack = new SystemSettingPack(BmsInstance);
            cloudKeyPack.IsHide = true;
            cloudKeyPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig threeSixCloudKey = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            threeSixCloudKey.IsText = true;
            threeSixCloudKey.IsTextBox = true;
            cloudKeyPack.Configs.Add(threeSixCloudKey);
            cloudKeyPack.HasRead = true;
            // Reads the key from the selected pack through the link.
            cloudKeyPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            cloudKeyPack.HasWrite = true;
            cloudKeyPack.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager args = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(args.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // A value longer than 13 characters is rejected before polling is stopped,
                        // so polling keeps running. For example, 14 characters shows the LengthErr
                        // notice and sends nothing.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The task runs on a pool thread, so the notice is marshalled to the
                            // UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("LengthErr"), LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                            return;
                        // Sent only after the length check passes; the link builds the frame from
                        // the BMS state.
                        SendPack sendPack = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(cloudKeyPack);

            // Pack index 10, hidden. Items: 0 Bluetooth name (the input), 1 rssi.
            SystemSettingPack blueReadPack = new SystemSettingPack(BmsInstance);
            blueReadPack.IsHide = true;
            blueReadPack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig blueName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            blueName.IsText = true;
            blueName.IsTextBox = true;
            blueReadPack.Configs.Add(blueName);
            SystemConfig rssiVal = new SystemConfig("rssi", 0, BmsInstance);
            rssiVal.IsText = true;
            rssiVal.IsTextBox = true;
            blueReadPack.Configs.Add(rssiVal);

            blueReadPack.HasRead = true;
            // This Read sends the typed name as its payload and builds the frame here instead of
            // through the link. It uses the same layout as the SSID read, apart from the sub-code.
            blueReadPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name shows a prompt on the UI thread and returns before
                        // polling is stopped.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}", ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        // The same command byte is used for the SSID read; the two differ only in
                        // the code passed to GenB35CMD.
                        byte cmd = 0x67;
                        string packStr = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // Payload is one length byte followed by the ASCII bytes. For example,
                        // "AB" gives {2, 0x41, 0x42}. The length byte is the character count cast
                        // to byte, so a 256-character name would encode as 0.
                        byte[] datas = new byte[packStr.Length + 1];
                        datas[0] = (byte)packStr.Length;
                        byte[] packData = System.Text.Encoding.ASCII.GetBytes(packStr);
                        Array.Copy(packData, 0, datas, 1, packData.Length);
                        // The payload is wrapped by GenB35CMD with 0x0f04 and then framed by
                        // GenCommand with the BMS address and cmd. Cmd is stored next to Command
                        // on the SendPack.
                        byte[] cmds = GenB35CMD(datas, 0x0f04);
                        byte[] command = GenCommand(cmds, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // Keeps polling stopped, and this worker thread blocked, for 3 seconds
                        // after queuing before resuming.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(blueReadPack);

            // Pack index 11, hidden. Items: 0 SSID (the input), 1 rssi.
            SystemSettingPack ssidPack = new SystemSettingPack(BmsInstance);
            ssidPack.IsHide = true;
            ssidPack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig ssidName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            ssidName.IsText = true;
            ssidName.IsTextBox = true;
            ssidPack.Configs.Add(ssidName);
            SystemConfig rssiValue = new SystemConfig("rssi", 0, BmsInstance);
            rssiValue.IsText = true;
            rssiValue.IsTextBox = true;
            ssidPack.Configs.Add(rssiValue);

            ssidPack.HasRead = true;
            ssidPack.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null SSID shows a prompt and returns before polling is
                        // touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput")}{ResourceManager.Current.GetStringResourceByKey("SSID")}", ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // As in the Bluetooth read, polling resumes only after a 3-second pause.
                        if (!taskManager.StopPolling(true)) return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        // Payload layout is the same as the Bluetooth read: the length byte, then
                        // the ASCII bytes of the SSID.
                        string packStr = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        byte[] datas = new byte[packStr.Length + 1];
                        datas[0] = (byte)packStr.Length;
                        byte[] packData = System.Text.Encoding.ASCII.GetBytes(packStr);
                        Array.Copy(packData, 0, datas, 1, packData.Length);
                        // Code 0x0f05 here, against 0x0f04 for the Bluetooth name; the command
                        // byte is the same.
                        byte[] cmds = GenB35CMD(datas, 0x0f05);
                        byte[] command = GenCommand(cmds, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSettingPacks.Add(ssidPack);

            // Pack index 12. Items: 0 low SOC threshold, 1 high SOC threshold. All four commands
            // build frames here with GenCommand and never use the resolved link.
            SystemSettingPack cellFormerPack = new SystemSettingPack(BmsInstance);
            cellFormerPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_SOCThreshold");
            SystemConfig soc = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LowSOCThreshold"), 0, BmsInstance);
            soc.IsTextBox = true;
            soc.CanRead = true;
            soc.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x92;
                        // Read requests carry an empty payload; only the command byte and address
                        // differ between the low (0x92) and high (0x94) reads.
                        byte[] command = GenCommand(new byte[] { }, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            soc.CanWrite = true;
            soc.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x93;
                        // The entered value is truncated to an integer and then to its low byte.
                        // For example, 20.7 sends 20, and 300 sends 44 because 300 − 256 = 44. No
                        // range check is made.
                        byte[] datas = new byte[] { (byte)(int)bms.SystemCfgs[12].Configs[0].SetValue };
                        byte[] command = GenCommand(datas, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cellFormerPack.Configs.Add(soc);

            SystemConfig socTwo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighSOCThreshold"), 0, BmsInstance);
            socTwo.IsTextBox = true;
            socTwo.CanRead = true;
            // Same as the low-threshold read, but with command byte 0x94.
            socTwo.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x94;
                        byte[] command = GenCommand(new byte[] { }, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            socTwo.CanWrite = true;
            socTwo.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x95;
                        // Same one-byte conversion as the low threshold, reading Configs[1] of
                        // pack 12.
                        byte[] datas = new byte[] { (byte)(int)bms.SystemCfgs[12].Configs[1].SetValue };
                        byte[] command = GenCommand(datas, bms.Adr, cmd);
                        sendPack.Command = command;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            cellFormerPack.Configs.Add(socTwo);

            systemSettingPacks.Add(cellFormerPack);

            // The caller receives the packs in the order above; any SystemCfgs index used by these
            // commands assumes that order.
            return systemSettingPacks;
        }
    }
}
