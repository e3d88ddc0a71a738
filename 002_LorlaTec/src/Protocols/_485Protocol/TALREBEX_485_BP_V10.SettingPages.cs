/*
 * Builds the settings pages this RS-485 protocol offers: voltage and current calibration, battery
 * count, start-up current and limit gear, intermittent charge limit, pack capacity, cycle count,
 * and product information. Each page is a SystemSettingPack that holds SystemConfig rows. Each row
 * or page gets RelayCommands for Calibration, Reset, Write or Read. When clicked, a command
 * resolves the BMS, ConfigManager, TaskManager and the selected CommunicationLink from
 * BootStrapper. It then works on a background task: it stops polling, enqueues a frame built from
 * the connected BMS and resumes polling. The Reset and cycle-count commands reach
 * masterBms.SystemCfgs by fixed positions, and those positions agree with the order of additions
 * in this method, so reordering pages or rows changes what they touch.
 */
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using UnitsNet;
using UnitsNet.Units;
using static LorlaTec.Common.GlobalMaster;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_BP_V10 : RS485Protocal
    {
        #region ÒÇ ±í ÅÌ Â¼ È¡ Êý ¾Ý

        /// <summary>
        /// Returns a new collection on every call, with eight pages in a fixed order: voltage,
        /// current, battery count, start-up current, intermittent charge, capacity, cycle and
        /// product info. Services are resolved inside each lambda rather than captured here. A
        /// command therefore uses whichever protocol is selected and whichever BMS is registered at
        /// the moment it is clicked, not when the pages were built.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();

            // Voltage page, index 0 in the returned collection; it has two calibration-only rows
            // and no read or write.
            var VoltAcquisition = new SystemSettingPack(BmsInstance);
            VoltAcquisition.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Base voltage row starting at 0f; it is a text box with only a Calibration command.
            var UBaseVal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0f, BmsInstance);
            UBaseVal.IsTextBox = true;
            UBaseVal.CanCalibration = true;
            // If the BMS is not connected, the command does nothing and gives no feedback.
            // Otherwise the work moves to a background task.
            UBaseVal.Calibration = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling returns false, the task exits before any frame is built
                        // and before ContinuePolling is called. A frame is only queued once
                        // polling has been halted.
                        if (taskManager.StopPolling(force: true) == false) return;
                        // The builder receives the whole BMS object rather than this row, so
                        // whatever value it sends is taken from masterBms.
                        var pack = _commLink.CalibrationReferenceVoltage(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });

                }
            });

            VoltAcquisition.Configs.Add(UBaseVal);
            // Total voltage row; same stop, enqueue, resume sequence as the base voltage row, but
            // the frame comes from CalibrationTotalVoltage.
            var UTotal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0f, BmsInstance);
            UTotal.IsTextBox = true;
            UTotal.CanCalibration = true;
            UTotal.Calibration = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        var pack = _commLink.CalibrationTotalVoltage(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });

                }
            });
            VoltAcquisition.Configs.Add(UTotal);


            // Current page, index 1. Its rows are added in the order charge (0), zero (1),
            // discharge (2), and the Reset commands below rely on those positions.
            var CurrentAcquisition = new SystemSettingPack(BmsInstance);
            CurrentAcquisition.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // Charge current row, with both Calibration and Reset.
            var ISHCCal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0f, BmsInstance);
            ISHCCal.CanCalibration = true;
            ISHCCal.IsTextBox = true;
            ISHCCal.Calibration = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        var pack = _commLink.CalibrationChargingCurrent(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });

                }
            });
            ISHCCal.CanReset = true;
            // Reset is the charge calibration sent with a value of zero. It writes 0f into the
            // row's SetValue first and then builds the same CalibrationChargingCurrent frame.
            ISHCCal.Reset = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // SystemCfgs[1] with Configs[0] is the current page's first row, the
                        // charge current row above. The SetValue assignment happens before the
                        // frame is built, so the builder reads 0 rather than the user's entry.
                        var cfg = masterBms.SystemCfgs[1];
                        cfg.Configs[0].SetValue = 0f;
                        var pack = _commLink.CalibrationChargingCurrent(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });

                }
            });

            CurrentAcquisition.Configs.Add(ISHCCal);
            // Zero-current row has Calibration only and no Reset; its frame comes from
            // CurrentZeroCalibration.
            var ICZeroCal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0f, BmsInstance);
            ICZeroCal.IsTextBox = true;
            ICZeroCal.CanCalibration = true;
            ICZeroCal.Calibration = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        var pack = _commLink.CurrentZeroCalibration(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });

                }
            });
            CurrentAcquisition.Configs.Add(ICZeroCal);
            // Discharge current row, with the same Calibration-plus-Reset pair as the charge row
            // but using the discharge builder.
            var ISHDCal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0f, BmsInstance);
            ISHDCal.CanCalibration = true;
            ISHDCal.IsTextBox = true;
            ISHDCal.Calibration = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        var pack = _commLink.CalibrationDisChargingCurrent(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });

                }
            });
            ISHDCal.CanReset = true;
            ISHDCal.Reset = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        var cfg = masterBms.SystemCfgs[1];
                        // Configs[2] is the third row added to the current page, this discharge
                        // row. It is zeroed before CalibrationDisChargingCurrent reads the BMS.
                        cfg.Configs[2].SetValue = 0f;
                        var pack = _commLink.CalibrationDisChargingCurrent(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });

                }
            });

            CurrentAcquisition.Configs.Add(ISHDCal);

            // The voltage and current pages go into the collection here, before the remaining
            // pages are built, which fixes them at indexes 0 and 1.
            systemSettingPacks.Add(VoltAcquisition);
            systemSettingPacks.Add(CurrentAcquisition);

            // Battery count page, index 2, with a single writable text box.
            var BMS2PACE = new SystemSettingPack(BmsInstance);
            BMS2PACE.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            var UValInNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), (float)0.0f, BmsInstance);
            UValInNum.IsTextBox = true;
            UValInNum.CanWrite = true;
            UValInNum.Write = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);

                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // SetNumberOfBattery builds the frame from masterBms. The row has no Read
                        // command, so the device value is not fetched from this page.
                        var pack = _commLink.SetNumberOfBattery(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });

            BMS2PACE.Configs.Add(UValInNum);
            systemSettingPacks.Add(BMS2PACE);

            // Start-up current page, index 3. It holds a writable and readable current row and the
            // limit-gear checkbox.
            var DEFAULT_CHG = new SystemSettingPack(BmsInstance);
            DEFAULT_CHG.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            var ICHG = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0f, BmsInstance);
            ICHG.SetItemSource( 1f, 1f, 350f);

            ICHG.CanWrite = true;
            ICHG.IsTextBox = true;
            ICHG.Write = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);

                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // Write sends SetCurrentLimitParameters built from the whole BMS.
                        var pack = _commLink.SetCurrentLimitParameters(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });

            ICHG.CanRead = true;
            ICHG.Read = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);

                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // Read builds its request from the device address alone. This command only
                        // queues the request and does not change the row's value itself.
                        var pack = commLink.ReadCurrentLimitParameters(masterBms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });
            DEFAULT_CHG.Configs.Add(ICHG);
   



            // The limit-gear row uses a different constructor: it takes the key "0x99_0809" and no
            // BmsInstance. The Write command finds the row again by that key, so the two strings
            // must stay identical.
            var SingleFunctionLimitingSw = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0f);
            SingleFunctionLimitingSw.SetItemSource( 5f, 1f, 100f);
            SingleFunctionLimitingSw.IsCheckBox = true;
            SingleFunctionLimitingSw.CanWrite = true;
            // Write does not go through the CommunicationLink. It looks the row up with
            // GlobalMaster.GetSystemConfig and passes its checkbox state to this protocol's own
            // ControlCommand with the BMS address.
            SingleFunctionLimitingSw.Write = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // Ticked (BValue true) sends ControlCategory.BIT8, and unticked sends
                        // BIT9, so one checkbox chooses between two control commands.
                        var pack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.BIT8 : ControlCategory.BIT9,masterBms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });

            SingleFunctionLimitingSw.CanRead = true;
            // Read sends no frame and does not stop polling. When connected, it only sets
            // DefaultStatus to true on this protocol instance from a background task.
            SingleFunctionLimitingSw.Read = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();

                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            DEFAULT_CHG.Configs.Add(SingleFunctionLimitingSw);
            // Both start-up current rows share this page, index 3.
            systemSettingPacks.Add(DEFAULT_CHG); //Ä¬ÈÏ³äµç


            // Intermittent charge page, index 4, with one combo box row.
            var BalancedCapacityPro = new SystemSettingPack(BmsInstance);
            BalancedCapacityPro.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            var aPPCC_IntermitentCharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), (float)0.00f, BmsInstance);
            aPPCC_IntermitentCharge.IsComboBox = true;
            // The combo box receives its item source from SetItemSource with 75f, 1f and 96f,
            // rather than accepting free text.
            aPPCC_IntermitentCharge.SetItemSource( 75f, 1f, 96f);
            aPPCC_IntermitentCharge.CanWrite = true;
            aPPCC_IntermitentCharge.Write = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // SetCapacityReleasePercentage builds the frame from masterBms. There is
                        // no Read command, so the current device setting is not loaded here.
                        var pack = _commLink.SetCapacityReleasePercentage(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });
            BalancedCapacityPro.Configs.Add(aPPCC_IntermitentCharge);
            systemSettingPacks.Add(BalancedCapacityPro);

           
            // Capacity page, index 5. It has three plain text boxes: remaining, full and design
            // capacity.
            var electricQuantity = new SystemSettingPack(BmsInstance);
            electricQuantity.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            var remainingC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0f, BmsInstance);
            remainingC.IsTextBox = true;
            electricQuantity.Configs.Add(remainingC);
            var maxC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0f, BmsInstance);
            maxC.IsTextBox = true;
            electricQuantity.Configs.Add(maxC);
            var designC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0f, BmsInstance);
            designC.IsTextBox = true;
            electricQuantity.Configs.Add(designC);

            // Unlike the other pages, read and write are set on the page rather than on rows.
            // HasRead and HasWrite enable them, and one Write or Read covers the whole page.
            electricQuantity.HasRead = true;
            electricQuantity.HasWrite = true;
            electricQuantity.Write = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);


                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // SetPACKCapacityInfo receives the whole BMS, so the values it sends are
                        // read from masterBms rather than from the row objects created above.
                        var pack = _commLink.SetPACKCapacityInfo(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });
            electricQuantity.Read = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // GetPACKCapacityInfo needs only the address. This command queues the
                        // request and assigns nothing to the three rows.
                        var pack = _commLink.GetPACKCapacityInfo(masterBms.Adr);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });
            systemSettingPacks.Add(electricQuantity);

            // Cycle page, index 6, with one writable text box for the cycle count.
            var loopSetting = new SystemSettingPack(BmsInstance);
            loopSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            var cycToZero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0f, BmsInstance);
            cycToZero.SetItemSource( 0f, 1f, 65535f);
            cycToZero.IsTextBox = true;
            cycToZero.CanWrite = true;
            cycToZero.Write = new RelayCommand(() =>
            {
                // SystemCfgs[6].Configs[0] is this cycle-count row, the first row of the seventh
                // page added. The checks run on the calling thread before any service use. For
                // example, a SetValue of 100 passes both checks and is sent. A value of -1 or
                // 70000 fails a check and the click silently does nothing.
                if (BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue < 65535f )
                {
                    // Together with the outer check, this accepts 0 up to, but not including,
                    // 65535.
                    if (BootStrapper.Resolve<BMS>().SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        var masterBms = BootStrapper.Resolve<BMS>();
                        var cfgS = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var _commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                        if (masterBms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (taskManager.StopPolling(force: true) == false) return;
                                // SetNumberOfCharges builds the frame from masterBms after polling
                                // has stopped.
                                var pack = _commLink.SetNumberOfCharges(masterBms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(force: true);
                            });
                        }
                    }
                }
            });
            loopSetting.Configs.Add(cycToZero);
            systemSettingPacks.Add(loopSetting);

            // Product info page, index 7. It has two text rows (IsText) for BMS and pack
            // information; each can be written but not read.
            var factoryInfo = new SystemSettingPack(BmsInstance);
            factoryInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            var BMSSN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0f, BmsInstance);
            BMSSN.IsText = true;
            BMSSN.IsTextBox = true;
            BMSSN.CanWrite = true;
            BMSSN.Write = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // SetBMSProductInformation builds the frame from the whole BMS, not from
                        // this row.
                        var pack = commLink.SetBMSProductInformation(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });
            factoryInfo.Configs.Add(BMSSN);
            var PACKSN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), (float)(0.0), BmsInstance);
            PACKSN.IsText = true;
            PACKSN.IsTextBox = true;
            PACKSN.CanWrite = true;
            PACKSN.CanWrite = true;
            PACKSN.Write = new RelayCommand(() =>
            {
                var masterBms = BootStrapper.Resolve<BMS>();
                var cfgS = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var commLink = BootStrapper.Resolve<CommunicationLink>(cfgS.SelectedProtocolName);
                if (masterBms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(force: true) == false) return;
                        // The pack info row uses its own builder, SetPACKProductInformation, and
                        // otherwise follows the same sequence as the BMS info row.
                        var pack = commLink.SetPACKProductInformation(masterBms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(force: true);
                    });
                }
            });

            factoryInfo.Configs.Add(PACKSN);
            systemSettingPacks.Add(factoryInfo);




            // The caller receives all eight pages. No command has run yet; frames are only built
            // when a user triggers a command.
            return systemSettingPacks;
        }
        #endregion
    }
}
