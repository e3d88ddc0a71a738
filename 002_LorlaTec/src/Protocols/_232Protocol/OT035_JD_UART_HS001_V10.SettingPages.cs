/*
 * Builds the settings page of this protocol as an ordered list of groups, each holding input
 * fields and the commands behind their buttons. Nearly every command works the same way: when
 * clicked, it resolves the BMS, config manager, task manager and communication link, and returns
 * at once if the BMS is not connected. Otherwise it starts a background task that pauses polling,
 * enqueues one frame and resumes polling. Some groups build their frames here with GenB35CMD and
 * GenCommand and keep polling paused for three seconds, and one writes a record to SQLite instead
 * of the device. Several commands reach fields by position in SystemCfgs, so they depend on the
 * order in which groups and fields are added.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Panuon.UI.Silver;
using LorlaTec.Interface;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT035_JD_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns a fresh collection on each call, so each caller gets its own field objects.
        /// Groups are added in a fixed order, and the command bodies reach fields by that order: 0
        /// voltage, 1 current, 2 cell or slave count, 3 start-up current, 4 intermittent charge, 5
        /// capacity, 6 cycles, 7 product info, 8 module info, 9 terminal serial, 10 Bluetooth name,
        /// 11 SSID, 12 network connect, 13 to 15 compensation values 1 to 3. Inserting or moving a
        /// group shifts those indexes.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Each group below is assigned to systemSetting and each field to systems, then added.
            // The command lambdas do not capture these two variables, so reusing them for the next
            // item does not change commands already built.
            ObservableCollection<SystemSettingPack> systemSettingPacks = new ObservableCollection<SystemSettingPack>();
            //电压校准
            SystemSettingPack systemSetting;
            // Holds whichever field is being built at the moment. Each one must be added to
            // systemSetting.Configs before the variable is reassigned, or it is lost.
            SystemConfig systems;
            // Voltage calibration group. Its two fields have only a Calibrate button, and each
            // button sends a different link request.
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };
            // The command resolves its services each time it runs, not when the page is built. A
            // click therefore uses whichever protocol is selected in ConfigManager at that moment.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true, Calibration = new RelayCommand(() => 
            {
                // The BMS is resolved from the container. It is expected to be the same object
                // that link requests read their set values from.
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                // The link is looked up by the selected protocol name. A protocol with no
                // registered link for that name would fail here, on the UI thread.
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                // If the BMS is not connected, the click does nothing and no notice is shown.
                if (bms.IsConnect)
                {
                    // The exchange with the task manager runs off the UI thread, so the page stays
                    // responsive while polling stops.
                    Task.Factory.StartNew(() =>
                    {
                        // StopPolling(true) returning false ends the task before anything is
                        // queued. In that case the command is not sent, and polling is not resumed
                        // by this task.
                        if (!taskManager.StopPolling(true)) return;
                        // The request builder reads its input from the bms object. The value typed
                        // into this field must therefore already be in the model when the task
                        // runs.
                        var cmd = link.CalibrationReferenceVoltage(bms);
                        // The frame is only enqueued here; this task does not wait for the reply.
                        taskManager.Transfer_Enqueue(cmd);
                        // Polling is resumed right after the frame is queued, whether or not the
                        // device has answered yet.
                        taskManager.ContinuePolling(true);
                    });
                }
            }) };
            // Field 0 of group 0 is reference voltage calibration.
            systemSetting.Configs.Add(systems);
            // Field 1 of group 0 follows the same pattern, but sends the total-voltage calibration
            // request.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true, Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }) };
            // The voltage group is complete and is added at index 0.
            systemSetting.Configs.Add(systems);
            systemSettingPacks.Add(systemSetting);
            //电流校准
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };
            // Current calibration group, index 1. Its charge-current field has both a Calibrate
            // button and a Reset button.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance) { CanCalibration = true, IsTextBox = true, Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Builds the charge-current calibration request from whatever value the
                        // model holds for this field.
                        var cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }), CanReset = true, Reset = new RelayCommand(() => {
                // Reset uses the same service lookup as Calibrate. The difference is that it
                // forces the value to zero before building the request.
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // SystemCfgs[1].Configs[0] is this charge-current field (group 1, field
                        // 0). Setting it to 0 before building the request makes the calibration
                        // frame carry zero. For example, after a user entered 12.5, Reset still
                        // sends 0. The field keeps 0 afterwards.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        // This is the same request builder as Calibrate, so Reset differs only in
                        // the value it sends.
                        var cmd = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }) };
            // Charge current is field 0 of group 1. The Reset command above depends on that
            // position.
            systemSetting.Configs.Add(systems);
            // Zero-current calibration, field 1 of group 1, has no Reset button. It sends the
            // zero-calibration request.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true, Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }) };
            systemSetting.Configs.Add(systems);
            // Discharge-current calibration, field 2 of group 1, has the same Calibrate and Reset
            // pair as charge current.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance) { CanCalibration = true, IsTextBox = true, Calibration = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }), CanReset = true, Reset = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Index [1].Configs[2] is the discharge field added two fields after
                        // charge current. It is zeroed and then sent through the discharge
                        // calibration request.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var cmd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }) };
            // If a field is inserted before discharge current in this group, the index used by its
            // Reset must change with it.
            systemSetting.Configs.Add(systems);
            // The current group is added at index 1, the position both Reset commands write to.
            systemSettingPacks.Add(systemSetting);
            //BMS电池电芯从机数操作
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            // Group 2 has one writable field. Write sends the count held in the model through
            // SetNumberOfBattery.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance) { IsTextBox = true, CanWrite = true, Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }) };
            systemSetting.Configs.Add(systems);
            // The cell or slave count group is added at index 2.
            systemSettingPacks.Add(systemSetting);
            //启动充电电流
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            // Start-up current group, index 3. This group sets its properties one by one instead
            // of with an object initializer; the result is the same.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The bounds passed here apply only to this field. The write command below does not
            // check them again.
            systems.SetItemSource(1, 1, 350);
            systems.CanWrite = true;
            systems.IsTextBox = true;
            systems.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Write sends the current-limit parameters built from the whole BMS model.
                        var cmd = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systems.CanRead = true;
            // Read requests the current-limit parameters for the pack selected in bms.SelectPack.
            // The answer is handled wherever the task manager routes replies, not in this lambda.
            systems.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSetting.Configs.Add(systems);
            // This field is created by key with a resource title and no BMS instance. Its key
            // "0x99_0809" is the same string used to look it up in the write command below, so the
            // two must stay equal.
            systems = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            systems.SetItemSource(5, 1, 100);
            // Shown as a check box. The checked state is read back as BValue when Write runs.
            systems.IsCheckBox = true;
            systems.CanWrite = true;
            // Write resolves only the BMS and task manager, because the frame comes from this
            // class's own ControlCommand and not from the link.
            systems.Write = new RelayCommand(() => 
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // The check box chooses the category. When BValue is true,
                        // AutoChargingContorl is sent; otherwise AutoChargingMannualContorl is
                        // sent, both for the selected pack. The value is read from GlobalMaster
                        // when the task runs, not when the button was clicked.
                        var cmd = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.AutoChargingContorl : ControlCategory.AutoChargingMannualContorl, bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systems.CanRead = true;
            // Read sends no frame. It only sets DefaultStatus to true on a background task, and
            // only while the BMS is connected.
            systems.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        this.DefaultStatus = true;
                    });
                }
            });
            systemSetting.Configs.Add(systems);
            // The start-up current group, with its two fields, is added at index 3.
            systemSettingPacks.Add(systemSetting);
            //间歇充电设置
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            // Intermittent charge group, index 4. It has one combo box field, written through
            // SetCapacityReleasePercentage.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            systems.IsComboBox = true;
            // The combo box is filled from the range passed here. Values outside it cannot be
            // picked, because the field is not a text box.
            systems.SetItemSource(75, 1, 96);
            systems.CanWrite = true;
            systems.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var cmd = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSetting.Configs.Add(systems);
            // The intermittent charge group is added at index 4.
            systemSettingPacks.Add(systemSetting);
            //电量设置
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };
            // Capacity group, index 5. Its three text fields (remaining, full and design capacity)
            // have no per-field buttons. They are written and read together through the group's
            // own Read and Write.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };
            systemSetting.Configs.Add(systems);
            // HasRead and HasWrite enable the group-level buttons, whose commands are assigned
            // just below.
            systemSetting.HasRead = true;
            systemSetting.HasWrite = true;
            systemSetting.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Write sends all three capacity values in one request built from the
                        // model.
                        var cmd = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Read asks the selected pack for its capacity info. The reply, handled
                        // elsewhere, is what fills the three fields.
                        var cmd = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The capacity group is added at index 5.
            systemSettingPacks.Add(systemSetting);
            //循环设置
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            // Cycle count group, index 6.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The item source sets the field's own bounds. The write command also checks the value
            // before anything is resolved or sent.
            systems.SetItemSource(0, 1, 65535);
            systems.IsTextBox = true;
            systems.CanWrite = true;
            systems.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // Index [6].Configs[0] is this cycle field. Only values from 0 up to 64999... more
                // precisely from 0 to 65534 pass, since the check is strictly below 65535. Any
                // other value ends the click silently, with no notice and no frame.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var setting = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // Builds the set-number-of-charges request from the model once the
                            // range check has passed.
                            var cmd = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(cmd);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            systemSetting.Configs.Add(systems);
            // The cycle group is added at index 6.
            systemSettingPacks.Add(systemSetting);
            //设置产品信息
            systemSetting = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            // Product info group, index 7. Its two text fields each have their own Write, one for
            // BMS information and one for pack information.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance) { IsText = true, IsTextBox = true, CanWrite = true, Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Sends the BMS product information held in the model. IsText marks the
                        // field as carrying a string value.
                        var cmd = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            }) 
            };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance) { IsText = true, IsTextBox = true, CanWrite = true, Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        // Sends the pack product information. This is the same pattern as the BMS
                        // field, with a different link request.
                        var cmd = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    }); 
                }
            }) 
            };
            systemSetting.Configs.Add(systems);
            // The product info group is added at index 7.
            systemSettingPacks.Add(systemSetting);
            //WIFI模组拓展信息
            systemSetting = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo") };
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            // The last four fields use literal English titles instead of resource keys.
            systems = new SystemConfig("license", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig("ssid", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig("password", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            // This group enables Read, Write and a third button, titled "Reset", which runs the
            // Connect command.
            systemSetting.HasRead = true;
            systemSetting.HasWrite = true;
            systemSetting.HasConnect = true;
            systemSetting.ConnectTitle = "Reset";
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) return;
                        // Read asks the selected pack for its special parameters. The reply is
                        // what fills these fields.
                        var cmd = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Write sends nothing to the device. It saves the current field values as a new row in
            // a local SQLite table. It checks no connection and runs synchronously inside the
            // command.
            systemSetting.Write = new RelayCommand(() => {
                // Doubles every single quote and turns null into an empty string, so each value
                // can sit inside a single-quoted SQL literal. For example, O'Neil becomes O''Neil,
                // and null becomes an empty string.
                Func<string, string> quote = s => (s ?? string.Empty).Replace("'", "''");
                var sql = new StringBuilder();
                // The table is created on first use. Afterwards, CREATE TABLE IF NOT EXISTS leaves
                // an existing table as it is.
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
                // The result of the create statement is not checked. Only the insert below decides
                // which notice is shown.
                SQLiteHelper.ExecuteNonQuery(sql.ToString());
                // A new builder is started so that the insert is executed on its own.
                sql = new StringBuilder();
                sql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is the local time when the button was clicked, formatted like
                // 2000-01-31 13:05:09.
                sql.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                // Fields 1 to 6 of group 8 go into the columns MacAddress, FirmwareVersion,
                // License, rssi, ssid and Password, in that order. Field 0, the module status, is
                // not stored.
                sql.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sql.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sql.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sql.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sql.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                // The last value has no trailing comma, because it closes the VALUES list.
                sql.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sql.AppendLine(");");
                // Success means at least one row was affected. With a single-row insert this is 1;
                // a result of 0 or less shows the error notice.
                if (SQLiteHelper.ExecuteNonQuery(sql.ToString()) > 0)
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                else Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
            });
            // Connect, shown as "Reset", enqueues the 0x99 frame through GlobalMaster, which
            // handles its own connection check.
            systemSetting.Connect = new RelayCommand(() => {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0x99H(0x30));
            });
            // The module info group is added at index 8.
            systemSettingPacks.Add(systemSetting);
            //终端序列号
            systemSetting = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN") };
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systemSetting.HasRead = true;
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() => {
                        if (!taskManager.StopPolling(true)) return;
                        // Read asks the selected pack for its key value. The reply, routed
                        // elsewhere, fills field [9].Configs[0].
                        var cmd = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSetting.HasWrite = true;
            systemSetting.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The length check happens before polling stops, so a value that is too
                        // long leaves polling untouched. For example, 13 characters are sent and
                        // 14 are refused with a notice.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The task runs off the UI thread, so the notice is marshalled to the
                            // UI dispatcher before it is shown.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // SetCloudKey reads the serial from the model. By this point it is known
                        // to be no longer than 13 characters.
                        var cmd = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(cmd);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The terminal serial group is added at index 9.
            systemSettingPacks.Add(systemSetting);
            //蓝牙名称
            systemSetting = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName") };
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            // A second "rssi" field is displayed in this group, but the read command does not use
            // it.
            systems = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systemSetting.HasRead = true;
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty name is refused with a notice before polling stops, so no frame
                        // is built and polling continues.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        // From here the frame is built by hand: a length-prefixed name wrapped by
                        // GenB35CMD with sub-code 0x0f04, then framed by GenCommand with command
                        // byte 0x67 and the BMS address.
                        var sendpack = new SendPack();
                        byte cmd = 0x67;
                        var SSIDstr = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the name. For example, "AB"
                        // gives {0x02, 0x41, 0x42}.
                        var SSIDstrbytes = new byte[SSIDstr.Length + 1];
                        // The length is cast to a byte, so a name of 256 characters is prefixed
                        // with 0 and one of 300 characters with 44.
                        SSIDstrbytes[0] = (byte)SSIDstr.Length;
                        // Encoding.ASCII gives one byte per character and replaces characters
                        // outside ASCII with '?'. This keeps the copied byte count equal to the
                        // prefix.
                        var strbytes = System.Text.ASCIIEncoding.ASCII.GetBytes(SSIDstr);
                        Array.Copy(strbytes, 0, SSIDstrbytes, 1, strbytes.Length);
                        // The hand-built payload and the sub-code 0x0f04 are passed unchanged to
                        // GenB35CMD.
                        var data = GenB35CMD(SSIDstrbytes, 0x0f04);
                        var command = GenCommand(data, bms.Adr, cmd);
                        // Both the framed bytes and the command byte are stored on the SendPack.
                        // Cmd is set to the same 0x67 that was used to build the frame.
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // Polling stays paused for three seconds after the frame is queued. This
                        // holds the background thread, not the UI.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The Bluetooth name group is added at index 10.
            systemSettingPacks.Add(systemSetting);
            //SSID
            systemSetting = new SystemSettingPack(BmsInstance) { IsHide = true, Title = ResourceManager.Current.GetStringResourceByKey("ForSSID") };
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig("rssi", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systemSetting.HasRead = true;
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID is refused before polling stops, in the same way as the
                        // Bluetooth name.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        byte cmd = 0x67;
                        var SSIDstr = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        var SSIDstrbytes = new byte[SSIDstr.Length + 1];
                        // The length byte wraps for SSIDs longer than 255 characters. For example,
                        // 260 characters are prefixed with 4.
                        SSIDstrbytes[0] = (byte)SSIDstr.Length;
                        var strbytes = System.Text.ASCIIEncoding.ASCII.GetBytes(SSIDstr);
                        Array.Copy(strbytes, 0, SSIDstrbytes, 1, strbytes.Length);
                        // The frame differs from the Bluetooth one only in the sub-code given to
                        // GenB35CMD.
                        var data = GenB35CMD(SSIDstrbytes, 0x0f05);
                        var command = GenCommand(data, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        // The three-second hold before polling resumes matches the Bluetooth
                        // command.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The SSID group is added at index 11.
            systemSettingPacks.Add(systemSetting);
            //连接网络
            systemSetting = new SystemSettingPack(BmsInstance) { IsHide = true, Title = "Connect Network" };
            systems = new SystemConfig("ssid", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig("password", 0, BmsInstance) { IsText = true, IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systemSetting.HasConnect = true;
            systemSetting.Connect = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be non-empty. The SSID is checked first, so when both
                        // are empty only the SSID notice appears.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        byte cmd = 0x67;
                        var SSIDstr = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        var PASSstr = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // The buffer holds the SSID and the password, each preceded by its own
                        // length byte, which makes it two bytes longer than the two strings
                        // together.
                        var SSIDstrbytes = new byte[SSIDstr.Length + PASSstr.Length + 2];
                        // Layout: [ssidLen][ssid bytes][passLen][pass bytes]. For example, ssid
                        // "ab" and password "xyz" give 7 bytes: {2, 'a', 'b', 3, 'x', 'y', 'z'}.
                        SSIDstrbytes[0] = (byte)SSIDstr.Length;
                        var strbytes = System.Text.ASCIIEncoding.ASCII.GetBytes(SSIDstr);
                        Array.Copy(strbytes, 0, SSIDstrbytes, 1, strbytes.Length);
                        // The password length byte sits right after the SSID bytes, at index SSID
                        // length + 1. For "ab", that is index 3.
                        SSIDstrbytes[SSIDstr.Length + 1] = (byte)PASSstr.Length;
                        strbytes = System.Text.ASCIIEncoding.ASCII.GetBytes(PASSstr);
                        // Password bytes start at SSID length + 2. For "ab", that is index 4.
                        Array.Copy(strbytes, 0, SSIDstrbytes, SSIDstr.Length + 2, strbytes.Length);
                        // The combined payload is wrapped with sub-code 0x0f03 and then framed
                        // with the same 0x67 command byte as the other module frames.
                        var data = GenB35CMD(SSIDstrbytes, 0x0f03);
                        var command = GenCommand(data, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // The network connect group is added at index 12.
            systemSettingPacks.Add(systemSetting);
            //SOC补偿值设置1
            systemSetting = new SystemSettingPack(BmsInstance) { NeedPWD = true, Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "1" };
            // The cell selector is created with 1 as its starting value, while every other field
            // here starts at 0.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Cell"), 1, BmsInstance);
            // The combo box lists cell numbers from the range passed here.
            systems.SetItemSource(1, 1, 16);
            systems.IsComboBox = true;
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Resistance"), 0, BmsInstance) { IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systemSetting.HasRead = true;
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        byte cmd = 0xf0;
                        // Read sends command byte 0xf0 with an empty payload. Only the command
                        // byte and the address go into the frame.
                        var command = GenCommand(new byte[] { }, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSetting.HasWrite = true;
            systemSetting.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // A cell number of zero or below stops the write before polling is paused.
                        if (bms.SystemCfgs[13].Configs[0].SetValue <= 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        byte cmd = 0xf1;
                        // The cell number is truncated to an int and later sent as two bytes, high
                        // byte first.
                        var cellnum = (int)bms.SystemCfgs[13].Configs[0].SetValue;
                        // Resistance is multiplied by 1000 and truncated. For example, 0.0125
                        // becomes 12, and 1.5 becomes 1500.
                        var r = (int)(bms.SystemCfgs[13].Configs[1].SetValue * 1000);
                        // Both values are sent as big-endian 16-bit numbers. Cell 3 with r = 12
                        // gives {0x00, 0x03, 0x00, 0x0C}. Only the low 16 bits of r are kept, so r
                        // = 70000 is sent as 0x1170, which is 4464.
                        var senddata = new byte[] { (byte)(cellnum >> 8), (byte)cellnum, (byte)(r >> 8), (byte)r };
                        // The four-byte payload goes straight to GenCommand with command byte
                        // 0xf1, without GenB35CMD.
                        var command = GenCommand(senddata, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Compensation group 1 is added at index 13, the position its Write reads from.
            systemSettingPacks.Add(systemSetting);
            //SOC补偿值设置2
            systemSetting = new SystemSettingPack(BmsInstance) { NeedPWD = true, Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "2" };
            // Group 2 sets IsComboBox in the initializer rather than afterwards. This has the same
            // effect as in group 1.
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Cell"), 1, BmsInstance) { IsComboBox = true };
            systems.SetItemSource(1, 1, 16);
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Resistance"), 0, BmsInstance) { IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systemSetting.HasRead = true;
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        // Read for group 2 uses command byte 0xf2 with an empty payload.
                        byte cmd = 0xf2;
                        var command = GenCommand(new byte[] { }, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSetting.HasWrite = true;
            systemSetting.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Index [14] is this second compensation group, so its Write checks its
                        // own cell selector and not group 1's.
                        if (bms.SystemCfgs[14].Configs[0].SetValue <= 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        // Write for group 2 uses 0xf3 with the same four-byte layout as group 1.
                        byte cmd = 0xf3;
                        var cellnum = (int)bms.SystemCfgs[14].Configs[0].SetValue;
                        // This is the same milliunit scaling and truncation as group 1, applied to
                        // group 2's resistance field.
                        var r = (int)(bms.SystemCfgs[14].Configs[1].SetValue * 1000);
                        var senddata = new byte[] { (byte)(cellnum >> 8), (byte)cellnum, (byte)(r >> 8), (byte)r };
                        var command = GenCommand(senddata, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Compensation group 2 is added at index 14.
            systemSettingPacks.Add(systemSetting);
            //SOC补偿值设置3
            systemSetting = new SystemSettingPack(BmsInstance) { NeedPWD = true, Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "3" };
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Cell"), 1, BmsInstance);
            systems.SetItemSource(1, 1, 16);
            systems.IsComboBox = true;
            systemSetting.Configs.Add(systems);
            systems = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("Resistance"), 0, BmsInstance) { IsTextBox = true };
            systemSetting.Configs.Add(systems);
            systemSetting.HasRead = true;
            systemSetting.Read = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        // Read for group 3 uses 0xf4 with an empty payload.
                        byte cmd = 0xf4;
                        var command = GenCommand(new byte[] { }, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            systemSetting.HasWrite = true;
            systemSetting.Write = new RelayCommand(() => {
                var bms = BootStrapper.Resolve<BMS>();
                var setting = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(setting.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Index [15] is this third group. A cell value of 0 or below shows the
                        // notice and sends nothing.
                        if (bms.SystemCfgs[15].Configs[0].SetValue <= 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var sendpack = new SendPack();
                        // Write for group 3 uses 0xf5 with the same payload layout as the other
                        // two compensation groups.
                        byte cmd = 0xf5;
                        var cellnum = (int)bms.SystemCfgs[15].Configs[0].SetValue;
                        // The resistance is again scaled by 1000. For example, 0.02 becomes 20,
                        // which is sent as {0x00, 0x14}.
                        var r = (int)(bms.SystemCfgs[15].Configs[1].SetValue * 1000);
                        var senddata = new byte[] { (byte)(cellnum >> 8), (byte)cellnum, (byte)(r >> 8), (byte)r };
                        var command = GenCommand(senddata, bms.Adr, cmd);
                        sendpack.Command = command;
                        sendpack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendpack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Compensation group 3 is added last, at index 15.
            systemSettingPacks.Add(systemSetting);
            // The caller receives 16 groups in the order shown. Hidden groups are included too,
            // with only their IsHide flag set.
            return systemSettingPacks;
        }

        /// <summary>0x99 control command, data as its first byte (0x30: reset)</summary>
        public object C_0x99H(int data)
        {
            // The 0x99 code and the caller's data value are handed to GenCodeCommand, and its
            // result is returned unchanged as an object.
            return GenCodeCommand(0x99, data);
        }
    }
}
