/*
 * Builds the device's system-settings screen as thirteen titled groups (SystemSettingPack), each
 * holding SystemConfig entries with localized labels, and wires Read, Write, Calibration, Reset
 * and Connect RelayCommands onto entries or whole groups. Most commands follow one path: resolve
 * the shared BMS, ConfigManager and TaskManager and the CommunicationLink registered under the
 * selected protocol name, return if the device is not connected, then on a background task stop
 * polling, enqueue a SendPack and resume polling. Several handlers read user input back through
 * fixed positions such as bms.SystemCfgs[6].Configs[0], and those positions correspond to the
 * order of the Add calls in this method, so that order has to be kept. The last five groups are
 * flagged hidden; three of them build module frames by hand with GenB35CMD and GenCommand, and one
 * writes module details to a local SQLite table instead of the device.
 */
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Panuon.UI.Silver;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT042_FR_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on every call, with groups added in a fixed order: voltage at
        /// position 0, current 1, battery count 2, start-up current 3, intermittent charge 4,
        /// capacity 5, cycle count 6, product info 7, and then the hidden module info 8, module SN
        /// 9, Bluetooth name 10, SSID 11 and network connection 12. The index lookups in the
        /// handlers below assume exactly these positions.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var systemsetting = new ObservableCollection<SystemSettingPack>();
            // Voltage group, position 0. Its two entries only offer calibration, start with value
            // 0 and are edited in a text box.
            var voltage = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            // The command resolves its services when it is clicked, not when the group is built.
            // It therefore uses the CommunicationLink that matches the protocol selected at click
            // time.
            var basevoltage = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // The check runs on the invoking thread before any task starts. A disconnected
                    // device therefore leaves polling untouched and queues nothing.
                    if (bms.IsConnect == false)
                        return;
                    // Stopping polling, enqueueing and resuming all run on a thread-pool task
                    // rather than on the thread that invoked the command.
                    Task.Factory.StartNew(() =>
                    {
                        // If polling cannot be stopped, the task returns before building or
                        // enqueuing a frame and without calling ContinuePolling.
                        if (!taskmanager.StopPolling(true))
                            return;
                        // The link builds the calibration frame from the current bms state. The
                        // frame is queued while polling is halted, and only then is polling
                        // resumed; this order recurs in every device command below.
                        var pa = link.CalibrationReferenceVoltage(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            voltage.Configs.Add(basevoltage);
            var totalvoltage = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // Same stop, enqueue and resume sequence as the base-voltage entry. Only
                        // the link method that builds the frame differs.
                        var pa = link.CalibrationTotalVoltage(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            voltage.Configs.Add(totalvoltage);
            systemsetting.Add(voltage);

            // Current group, position 1. Its entries sit at Configs[0] for charge, Configs[1] for
            // zero and Configs[2] for discharge, and the Reset handlers below index these
            // positions directly.
            var ampere = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };
            // Charge current offers both calibration with the typed value and a Reset that
            // calibrates with zero.
            var chargcurrent = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        var pa = link.CalibrationChargingCurrent(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // SystemCfgs[1].Configs[0] is this charge-current entry in the order built
                        // here. Its SetValue is overwritten with 0 before the calibration frame is
                        // built, so Reset reuses the calibration path with a zero value and
                        // discards whatever the user typed.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var pa = link.CalibrationChargingCurrent(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            ampere.Configs.Add(chargcurrent);
            // Zero-current calibration has no Reset. It calls CurrentZeroCalibration, with the
            // same stop, enqueue and resume steps.
            var zerocurrent = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        var pa = link.CurrentZeroCalibration(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                })
            };
            ampere.Configs.Add(zerocurrent);
            // Discharge current mirrors the charge-current entry: Calibration sends the typed
            // value and Reset forces it to zero first.
            var discurrent = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        var pa = link.CalibrationDisChargingCurrent(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // Configs[2] is the discharge entry because it was added third to the
                        // current group. Adding an entry before it would make this line zero a
                        // different field.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var pa = link.CalibrationDisChargingCurrent(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            ampere.Configs.Add(discurrent);
            systemsetting.Add(ampere);

            // Battery-count group, position 2, with one writable text entry. SetNumberOfBattery
            // receives the whole bms object and builds the frame from it.
            var bmsInfo = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };
            var bmsNum = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        var pack = link.SetNumberOfBattery(bms);
                        taskmanager.Transfer_Enqueue(pack);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            bmsInfo.Configs.Add(bmsNum);
            systemsetting.Add(bmsInfo);

            // Start-up current group, position 3. It holds the start-up current entry and the
            // checkbox entry that follows.
            var onlinesetting = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };

            #region 手动开机电流设置
            var startcurrent = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance)
            {
                CanWrite = true,
                IsTextBox = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // The write passes the whole bms to SetCurrentLimitParameters.
                        var pa = link.SetCurrentLimitParameters(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // The read passes only bms.SelectPack, the selected pack, to
                        // ReadCurrentLimitParameters. This write-with-bms, read-with-SelectPack
                        // split recurs in the other groups.
                        var pa = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            startcurrent.SetItemSource(1, 1, 350);
            onlinesetting.Configs.Add(startcurrent);

            // This entry uses a different constructor: a key string "0x99_0809", a label from
            // GlobalMaster and no BmsInstance. The Write handler looks the entry up again through
            // GlobalMaster.GetSystemConfig with the same key, so the two key strings must stay
            // identical.
            var autoswitch = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0)
            {
                IsCheckBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Unlike the other handlers, this one resolves no ConfigManager or
                    // CommunicationLink, because the frame is built by this class's own
                    // ControlCommand.
                    var bms = BootStrapper.Resolve<BMS>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // A checked box (BValue true) sends the B35_Autodomain_Enable category and
                        // an unchecked box sends B35_Autodomain_Disable, both addressed to the
                        // selected pack.
                        var pa = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.B35_Autodomain_Enable : ControlCategory.B35_Autodomain_Disable, bms.SelectPack);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
                CanRead = true,
                Read = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    if (bms.IsConnect == false)
                        return;
                    // Read sends nothing to the device. It only sets DefaultStatus to true on a
                    // background task and never stops or resumes polling.
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                })
            };
            autoswitch.SetItemSource(5, 1, 100);
            onlinesetting.Configs.Add(autoswitch);
            systemsetting.Add(onlinesetting);
            #endregion

            // Intermittent-charge group, position 4, with one combo-box entry. Its item source is
            // set from 75 to 96 with step argument 1 just below.
            var intermittentcharge = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };
            var intermittentlimit = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // SetCapacityReleasePercentage builds the frame from the whole bms object.
                        var pa = link.SetCapacityReleasePercentage(bms);
                        taskmanager.Transfer_Enqueue(pa);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            intermittentlimit.SetItemSource(75, 1, 96);
            intermittentcharge.Configs.Add(intermittentlimit);
            systemsetting.Add(intermittentcharge);

            // Capacity group, position 5. Its three text entries (remaining, full and design
            // capacity) have no commands of their own; the group-level Read and Write set through
            // HasRead/HasWrite handle all three together.
            var currentele = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };
            var remindcapacity = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            currentele.Configs.Add(remindcapacity);
            var totalCapacity = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            currentele.Configs.Add(totalCapacity);
            var designCapacity = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            currentele.Configs.Add(designCapacity);
            currentele.HasRead = true;
            currentele.HasWrite = true;
            currentele.Write = new RelayCommand(() =>
             {
                 var bms = BootStrapper.Resolve<BMS>();
                 var config = BootStrapper.Resolve<ConfigManager>();
                 var taskmanager = BootStrapper.Resolve<TaskManager>();
                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                 if (bms.IsConnect == false)
                     return;
                 Task.Factory.StartNew(() =>
                 {
                     if (!taskmanager.StopPolling(true))
                         return;
                     // All three capacity values go out as the single SendPack returned by
                     // SetPACKCapacityInfo.
                     var pack = link.SetPACKCapacityInfo(bms);
                     taskmanager.Transfer_Enqueue(pack);
                     taskmanager.ContinuePolling(true);
                 });
             });
            currentele.Read = new RelayCommand(() =>
             {
                 var bms = BootStrapper.Resolve<BMS>();
                 var config = BootStrapper.Resolve<ConfigManager>();
                 var taskmanager = BootStrapper.Resolve<TaskManager>();
                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                 if (bms.IsConnect == false)
                     return;
                 Task.Factory.StartNew(() =>
                 {
                     if (!taskmanager.StopPolling(true))
                         return;
                     // The group read asks only for the selected pack's capacity info.
                     var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                     taskmanager.Transfer_Enqueue(pack);
                     taskmanager.ContinuePolling(true);
                 });
             });
            systemsetting.Add(currentele);

            // Cycle-count group, position 6, with one writable text entry.
            var numOfCycle = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };
            var circletimes = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    // The range check runs before the connection check and before any task starts.
                    // SystemCfgs[6].Configs[0] is this entry, and any value of 65535 or above, or
                    // below 0, is dropped with no notice. For example, 65534 is sent and 65535 is
                    // not.
                    if (bms.SystemCfgs[6].Configs[0].SetValue >= 65535 || bms.SystemCfgs[6].Configs[0].SetValue < 0)
                        return;
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        var pack = link.SetNumberOfCharges(bms);
                        taskmanager.Transfer_Enqueue(pack);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            circletimes.SetItemSource(0, 1, 65535);
            numOfCycle.Configs.Add(circletimes);
            systemsetting.Add(numOfCycle);

            // Product-info group, position 7. The two entries are string values (IsText) and are
            // written separately as BMS and PACK product information.
            var usedAmount = new SystemSettingPack(BmsInstance)
            {
                Title = Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };
            var ProductInfo = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // SetBMSProductInformation builds the frame from the bms object, and the
                        // frame goes through the usual stop, enqueue and resume steps.
                        var pack = link.SetBMSProductInformation(bms);
                        taskmanager.Transfer_Enqueue(pack);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            usedAmount.Configs.Add(ProductInfo);
            var PacProduct = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    var bms = BootStrapper.Resolve<BMS>();
                    var config = BootStrapper.Resolve<ConfigManager>();
                    var taskmanager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect == false)
                        return;
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskmanager.StopPolling(true))
                            return;
                        // The PACK variant uses SetPACKProductInformation with the same sequence.
                        var pack = link.SetPACKProductInformation(bms);
                        taskmanager.Transfer_Enqueue(pack);
                        taskmanager.ContinuePolling(true);
                    });
                }),
            };
            usedAmount.Configs.Add(PacProduct);
            systemsetting.Add(usedAmount);

            #region OT042_FR_UART_V11增加的功能

            BootStrapper.Resolve<ConfigManager>();

            // Module-info group, position 8, hidden. Its seven text entries occupy Configs[0]
            // through Configs[6] in the order added below, and the Write handler reads Configs[1]
            // to Configs[6] by those positions.
            var model = new SystemSettingPack(BmsInstance)
            {
                IsHide=true,
                Title = Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
            };
            var moduleCurrentStatus = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            model.Configs.Add(moduleCurrentStatus);
            var macAddress = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            model.Configs.Add(macAddress);
            var firmwareVersion = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            model.Configs.Add(firmwareVersion);
            var Licen = new SystemConfig("license", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            model.Configs.Add(Licen);
            var rssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            model.Configs.Add(rssi);
            var ssid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            model.Configs.Add(ssid);
            var wifiPSW = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            model.Configs.Add(wifiPSW);
            model.HasRead = true;
            model.HasWrite = true;
            // Read fills the group through GetSpecialPara on the selected pack.
            model.Read = new RelayCommand(() =>
              {
                  var bms = BootStrapper.Resolve<BMS>();
                  var config = BootStrapper.Resolve<ConfigManager>();
                  var taskmanager = BootStrapper.Resolve<TaskManager>();

                  var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);


                  if (bms.IsConnect == false)
                      return;

                  Task.Factory.StartNew(() =>
                  {
                      if (!taskmanager.StopPolling(true))
                          return;

                      var pack = link.GetSpecialPara(bms.SelectPack);
                      taskmanager.Transfer_Enqueue(pack);
                      taskmanager.ContinuePolling(true);
                  });
              });
            // Write does not contact the device. It runs directly in the command, with no
            // connection check and no background task, and stores the module fields in a local
            // SQLite table.
            model.Write = new RelayCommand(() =>
             {
                 var sql = new StringBuilder();
                 // CREATE TABLE IF NOT EXISTS makes the first write create the table and lets
                 // later writes reuse it. Every data column is NOT NULL.
                 sql.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                 sql.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                 sql.AppendLine("`date_time` DATE NOT NULL,");
                 sql.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                 sql.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                 sql.AppendLine("`License` VARCHAR(80) NOT NULL,");
                 sql.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                 sql.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                 sql.AppendLine("`Password` VARCHAR(80) NOT NULL");
                 sql.AppendLine(");");
                 SQLiteHelper.ExecuteNonQuery(sql.ToString());

                 var sql1 = new StringBuilder();
                 sql1.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                 // The timestamp is the local time formatted as yyyy-MM-dd HH:mm:ss inside a
                 // quoted literal.
                 sql1.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                 // Configs[1] to Configs[6] map to MAC address, firmware version, license, rssi,
                 // ssid and password in that order. Configs[0], the module status, is not stored.
                 // Each value has its single quotes doubled, so O'Neil is stored as 'O''Neil'. A
                 // null SetStrValue interpolates as empty, so '' is inserted and the NOT NULL
                 // constraint still holds.
                 sql1.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[1].SetStrValue?.Replace("'", "''")}',");
                 sql1.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[2].SetStrValue?.Replace("'", "''")}',");
                 sql1.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[3].SetStrValue?.Replace("'", "''")}',");
                 sql1.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[4].SetStrValue?.Replace("'", "''")}',");
                 sql1.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[5].SetStrValue?.Replace("'", "''")}',");
                 sql1.AppendLine($"'{BmsInstance.SystemCfgs[8].Configs[6].SetStrValue?.Replace("'", "''")}'");
                 sql1.AppendLine(");");
                 var result = SQLiteHelper.ExecuteNonQuery(sql1.ToString());
                 // A positive return from ExecuteNonQuery shows the success notice; zero or less
                 // shows the Fault notice. Both notices use the same title and the argument 3.
                 if (result > 0)
                 {
                     Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), Model.ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                 }
                 else
                     Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("Fault"), Model.ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
             });

            // The group's Connect button is labelled "Reset". It sends the B35_Wifi_Disable
            // control category to the selected pack through link.ControlCommand rather than
            // through this class's own ControlCommand.
            model.HasConnect = true;
            model.ConnectTitle = "Reset";
            model.Connect = new RelayCommand(() =>
             {
                 var bms = BootStrapper.Resolve<BMS>();
                 var config = BootStrapper.Resolve<ConfigManager>();
                 var taskmanager = BootStrapper.Resolve<TaskManager>();
                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                 if (bms.IsConnect == false)
                     return;

                 Task.Factory.StartNew(() =>
                 {
                     if (!taskmanager.StopPolling(true))
                         return;

                     var pack = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                     taskmanager.Transfer_Enqueue(pack);
                     taskmanager.ContinuePolling(true);
                 });
             });

            systemsetting.Add(model);


            // Module-SN group, position 9, hidden, with one text entry at Configs[0] that the
            // Write handler indexes.
            var mbms = new SystemSettingPack(BmsInstance)
            {
                IsHide=true,
                Title = Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
            };
            var c30SN = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            mbms.Configs.Add(c30SN);
            mbms.HasRead = true;
            mbms.Read = new RelayCommand(() =>
             {
                 var bms = BootStrapper.Resolve<BMS>();
                 var config = BootStrapper.Resolve<ConfigManager>();
                 var taskmanager = BootStrapper.Resolve<TaskManager>();

                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);


                 if (bms.IsConnect == false)
                     return;
                 Task.Factory.StartNew(() =>
                 {
                     if (!taskmanager.StopPolling(true))
                         return;
                     // Read requests the value through GetCloudKey on the selected pack.
                     var pack = link.GetCloudKey(bms.SelectPack);
                     taskmanager.Transfer_Enqueue(pack);
                     taskmanager.ContinuePolling(true);
                 });

             });
            mbms.HasWrite = true;
            mbms.Write = new RelayCommand(() =>
             {
                 var bms = BootStrapper.Resolve<BMS>();
                 var config = BootStrapper.Resolve<ConfigManager>();
                 var taskmanager = BootStrapper.Resolve<TaskManager>();

                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                 if (bms.IsConnect == false)
                     return;
                 Task.Factory.StartNew(() =>
                 {
                     // The 13-character limit is checked inside the task but before StopPolling,
                     // so a rejected value shows an error and leaves polling running. 13
                     // characters pass and 14 are rejected. The notice is marshalled through
                     // DispatcherHelper because this code runs on a pool thread.
                     if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                     {
                         DispatcherHelper.CheckBeginInvokeOnUI(() =>
                         {
                             Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("LengthErr"), Model.ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                         });
                         return;
                     }
                     if (!taskmanager.StopPolling(true))
                         return;
                     // SetCloudKey builds the frame from the whole bms object once the length
                     // check has passed.
                     var pack = link.SetCloudKey(bms);
                     taskmanager.Transfer_Enqueue(pack);
                     taskmanager.ContinuePolling(true);
                 });
             });
            systemsetting.Add(mbms);

            // Bluetooth-name group, position 10, hidden. It has a name entry at Configs[0] and an
            // rssi entry, and only the name is sent.
            var SNB35 = new SystemSettingPack(BmsInstance)
            {
                IsHide=true,
                Title = Model.ResourceManager.Current.GetStringResourceByKey("ForBlueToothName"),
            };
            var BlueToothName = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            SNB35.Configs.Add(BlueToothName);
            var blueRssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            SNB35.Configs.Add(blueRssi);
            SNB35.HasRead = true;
            SNB35.Read = new RelayCommand(() =>
             {
                 var bms = BootStrapper.Resolve<BMS>();
                 var config = BootStrapper.Resolve<ConfigManager>();
                 var taskmanager = BootStrapper.Resolve<TaskManager>();
                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);


                 if (bms.IsConnect == false)
                     return;
                 Task.Factory.StartNew(() =>
                 {
                     // An empty name shows a notice on the UI thread and returns before polling is
                     // paused.
                     if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                     {
                         DispatcherHelper.CheckBeginInvokeOnUI(() =>
                         {
                             Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput")+Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName"), Model.ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                         });
                         return;
                     }
                     if (!taskmanager.StopPolling(true)) return;
                     // Unlike the link-based commands, this frame is assembled in this class from
                     // the typed name.
                     SendPack pa = new SendPack();

                     byte cmd = (byte)0x67;
                     //数据体
                     string str = bms.SystemCfgs[10].Configs[0].SetStrValue;
                     // The payload is one length byte followed by the ASCII bytes of the name. For
                     // example, "AB" gives the three bytes 2, 0x41, 0x42.
                     var feilds = new byte[str.Length + 1];
                     feilds[0] = (byte)str.Length;
                     var strbyte = Encoding.ASCII.GetBytes(str);

                     Array.Copy(strbyte, 0, feilds, 1, strbyte.Length);
                     // GenB35CMD wraps the payload with the number 3844. GenCommand then frames
                     // the result with the device address bms.Adr and the command byte 0x67, which
                     // is also stored in pa.Cmd.
                     var b35CMD = GenB35CMD(feilds, 3844);
                     var command = GenCommand(b35CMD, bms.Adr, cmd);
                     pa.Command = command;
                     pa.Cmd = cmd;
                     taskmanager.Transfer_Enqueue(pa);
                     // After the frame is queued, polling stays halted for a fixed 3 seconds
                     // before ContinuePolling is called.
                     Thread.Sleep(3000);
                     taskmanager.ContinuePolling(true);
                 });

             });
            systemsetting.Add(SNB35);

            // SSID group, position 11, hidden. It mirrors the Bluetooth group but reads
            // SystemCfgs[11] and wraps the payload with 3845.
            var SNBSSID = new SystemSettingPack(BmsInstance)
            {
                IsHide=true,
                Title = Model.ResourceManager.Current.GetStringResourceByKey("ForSSID"),
            };
            var ssidName = new SystemConfig(Model.ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            SNBSSID.Configs.Add(ssidName);
            var ssidRssi = new SystemConfig("rssi", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            SNBSSID.Configs.Add(ssidRssi);
            SNBSSID.HasRead = true;
            SNBSSID.Read = new RelayCommand(() =>
             {
                 var bms = BootStrapper.Resolve<BMS>();
                 var config = BootStrapper.Resolve<ConfigManager>();
                 var taskmanager = BootStrapper.Resolve<TaskManager>();
                 var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);


                 if (bms.IsConnect == false)
                     return;
                 Task.Factory.StartNew(() =>
                 {
                     // An empty SSID is rejected with a notice before polling is paused.
                     if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                     {
                         DispatcherHelper.CheckBeginInvokeOnUI(() =>
                         {
                             Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput") + Model.ResourceManager.Current.GetStringResourceByKey("SSID"), Model.ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                         });
                         return;
                     }
                     if (!taskmanager.StopPolling(true)) return;
                     SendPack pa = new SendPack();

                     byte cmd = (byte)0x67;
                     //数据体
                     string str = bms.SystemCfgs[11].Configs[0].SetStrValue;
                     // Same layout as the Bluetooth name: one length byte followed by the ASCII
                     // bytes of the SSID.
                     var feilds = new byte[str.Length + 1];
                     feilds[0] = (byte)str.Length;
                     var strbyte = Encoding.ASCII.GetBytes(str);

                     Array.Copy(strbyte, 0, feilds, 1, strbyte.Length);
                     // The only differences from the Bluetooth frame are the number 3845 and the
                     // source string. The same 3-second hold follows before polling resumes.
                     var b35CMD = GenB35CMD(feilds, 3845);
                     var command = GenCommand(b35CMD, bms.Adr, cmd);
                     pa.Command = command;
                     pa.Cmd = cmd;
                     taskmanager.Transfer_Enqueue(pa);
                     Thread.Sleep(3000);
                     taskmanager.ContinuePolling(true);
                 });

             });
            systemsetting.Add(SNBSSID);

            // Network-connection group, position 12, hidden, with an unlocalized title. Its
            // Connect command sends the ssid at Configs[0] and the password at Configs[1] in one
            // frame.
            var ConNetWork = new SystemSettingPack(BmsInstance)
            {
                IsHide =true,
                Title = "Connect Network",
            };
            var netssid = new SystemConfig("ssid", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            ConNetWork.Configs.Add(netssid);
            var netpassword = new SystemConfig("password", 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,

            };
            ConNetWork.Configs.Add(netpassword);
            ConNetWork.HasConnect = true;
            ConNetWork.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskmanager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);


                if (bms.IsConnect == false)
                    return;
                Task.Factory.StartNew(() =>
                {
                    // The ssid is checked first and then the password. Each empty value gets its
                    // own notice, and either one stops the task before polling is paused.
                    if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                        });
                        return;
                    }
                    if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                        });
                        return;
                    }
                    // Polling is resumed after a fixed 3-second wait.
                    if (!taskmanager.StopPolling(true)) return;
                    SendPack pa = new SendPack();
                    byte cmd = (byte)0x67;
                    //数据体
                    string ssidstr = bms.SystemCfgs[12].Configs[0].SetStrValue;
                    string passstr = bms.SystemCfgs[12].Configs[1].SetStrValue;
                    // The payload holds two length-prefixed fields. For ssid "ab" and password
                    // "xyz" the array is 2+3+2 = 7 bytes: 2, 'a', 'b', 3, 'x', 'y', 'z'.
                    var feilds = new byte[ssidstr.Length + passstr.Length + 2];
                    feilds[0] = (byte)ssidstr.Length;
                    var strbyte = Encoding.ASCII.GetBytes(ssidstr);
                    Array.Copy(strbyte, 0, feilds, 1, strbyte.Length);

                    // The password length byte goes at index ssidstr.Length+1, right after the
                    // SSID bytes, and the password bytes start at ssidstr.Length+2. For "ab" these
                    // are indices 3 and 4.
                    feilds[ssidstr.Length + 1] = (byte)passstr.Length;
                    var passstrbyte = Encoding.ASCII.GetBytes(passstr);
                    Array.Copy(passstrbyte, 0, feilds, ssidstr.Length + 2, passstrbyte.Length);

                    // Wrapped with 3843 and framed with bms.Adr and command byte 0x67, the same
                    // way as the Bluetooth and SSID frames.
                    var b35CMD = GenB35CMD(feilds, 3843);
                    var command = GenCommand(b35CMD, bms.Adr, cmd);
                    pa.Command = command;
                    pa.Cmd = cmd;
                    taskmanager.Transfer_Enqueue(pa);
                    Thread.Sleep(3000);
                    taskmanager.ContinuePolling(true);
                });
            });
            systemsetting.Add(ConNetWork);


            #endregion

            // Returns the thirteen groups in the order whose positions the handlers above index
            // into.
            return systemsetting;
        }
    }
}
