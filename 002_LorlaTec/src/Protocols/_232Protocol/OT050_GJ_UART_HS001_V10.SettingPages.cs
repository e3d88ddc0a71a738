/*
 * Builds the settings-page layout for this RS-232 protocol: a set of temperature rows made by
 * TemperatureRows, and an ordered list of system-setting groups whose items carry read, write,
 * calibrate or reset commands. Most commands resolve the BMS, the config manager, the task manager
 * and a CommunicationLink by the selected protocol name when they run, not when the page is built.
 * On a separate task they then stop polling, enqueue one frame built by that link and resume
 * polling. A few handlers reach items by position in bms.SystemCfgs, so the order in which groups
 * and items are added here is part of how the page works. The three compensation groups differ:
 * they build frames from this class's own command-code methods and hand them to a GlobalMaster
 * helper.
 */
#region

using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Autofac;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

#endregion

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 底壳体协议v1.0 
    /// 可设置支持1-16节 电池
    /// </summary>
    public partial class OT050_GJ_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 温度行：AnalyseData 的注释：0xE1 为电芯温度过低，0xE7 的第一组为过温；0xDD、0xDF 的注释（功率保护设置功能开关）不是温度，按命令码称呼。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Seven rows are passed in this order, each as a pair of a title and a flag. First
            // come 0xDD and 0xDF for group 1, then 0xDD and 0xDF for group 2, then a Cell/UTP text
            // row, then 0xE7 group 2, and last 0xE7 group 1 with the extra "OTP" argument. The
            // flags run false, true, false, true, true, true, false. TemperatureRows consumes the
            // pairs, so changing the order or a flag changes the rows it produces.
            return TemperatureRows((GroupTitle(0xDD, 1), false), (GroupTitle(0xDF, 1), true), (GroupTitle(0xDD, 2), false), (GroupTitle(0xDF, 2), true),
                (Text("Cell", "UTP"), true), (GroupTitle(0xE7, 2), true), (GroupTitle(0xE7, 1, "OTP"), false));
        }

        /// <summary>
        /// Adds eleven groups in this order: voltage (0), current (1), battery count (2), start-up
        /// current (3), intermittent charge (4), capacity (5), charge cycles (6), product
        /// information (7) and compensation 1–3 (8–10). The reset and charge-cycle handlers index
        /// bms.SystemCfgs[1] and bms.SystemCfgs[6] by number. Those indices land on the intended
        /// groups only if bms.SystemCfgs follows this same order, so reordering or inserting groups
        /// before index 6 shifts what those handlers touch.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Groups appear in the returned collection in the order of the Add calls below, and
            // that order gives each group its index.
            var setPacks = new ObservableCollection<SystemSettingPack>();
            //Bms参数设置 系统配置 OK
            //设置电压校准
            var sys_volatg = new SystemSettingPack(BmsInstance) {Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage")};
            // The item's text comes from the resource key, and 0 and BmsInstance are passed the
            // same way for every BMS-bound item here. Only CanCalibration is set, not CanWrite or
            // CanRead, so Calibration is this item's only command.
            var sys_volatg_base = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true };
            // Services are looked up each time the command executes. As a result the link follows
            // whichever protocol is selected at click time rather than the one selected when the
            // page was built.
            sys_volatg_base.Calibration = new RelayCommand(() =>
                                                                {
                                                                    var bms = BootStrapper.Resolve<BMS>();
                                                                    var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                    var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                    // The CommunicationLink is resolved by name from
                                                                    // SelectedProtocolName. The calibration frame is
                                                                    // therefore built by that link instance, not by this
                                                                    // protocol object.
                                                                    var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                    // When the BMS is not connected, the command ends
                                                                    // here without any message. Otherwise the work
                                                                    // starts on a separate task that is not awaited, so
                                                                    // the command returns at once.
                                                                    if (bms.IsConnect)
                                                                        Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        // Polling must stop before anything is enqueued. If
                                                                                                        // StopPolling(true) returns false, the task ends
                                                                                                        // without enqueueing and without calling
                                                                                                        // ContinuePolling, so polling stays in whatever
                                                                                                        // state StopPolling left it.
                                                                                                        if (!taskManager.StopPolling(true))
                                                                                                        {
                                                                                                            return;
                                                                                                        }
                                                                                                        // CalibrationReferenceVoltage receives the whole bms
                                                                                                        // object. The frame it returns is handed to
                                                                                                        // Transfer_Enqueue, and this code does not wait for
                                                                                                        // a reply before resuming polling.
                                                                                                        var pf =link.CalibrationReferenceVoltage(bms);
                                                                                                        taskManager.Transfer_Enqueue(pf);
                                                                                                        // ContinuePolling is reached only after a successful
                                                                                                        // StopPolling, so every stop in this handler is
                                                                                                        // paired with a continue.
                                                                                                        taskManager.ContinuePolling(true);
                                                                                                    });
                                                                }

                                                    );
            // Base voltage becomes item 0 of the voltage group.
            sys_volatg.Configs.Add(sys_volatg_base);
            // Total voltage is item 1 of the voltage group. Its text box and calibration flags
            // match the base voltage item.
            var sys_volatg_total = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true };
            // Same flow as the base-voltage command; only the link method that builds the frame
            // differs.
            sys_volatg_total.Calibration = new RelayCommand(() =>
                                                             {
                                                                 var bms = BootStrapper.Resolve<BMS>();
                                                                 var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                 var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                 var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                 if (bms.IsConnect)
                                                                 {
                                                                     // Here the if uses braces, but the behaviour matches
                                                                     // the unbraced form used elsewhere: only the task
                                                                     // start is conditional.
                                                                     Task.Factory.StartNew(() =>
                                                                                            {
                                                                                                if (!taskManager.StopPolling(true)) return;
                                                                                                // CalibrationTotalVoltage builds the frame from the
                                                                                                // whole bms, like the reference-voltage calibration.
                                                                                                var pf = link.CalibrationTotalVoltage(bms);
                                                                                                taskManager.Transfer_Enqueue(pf);
                                                                                                taskManager.ContinuePolling(true);
                                                                                            });
                                                                 }
                                                             }
                                                             );
            // Total voltage is added after base voltage, giving the voltage group two items.
            sys_volatg.Configs.Add(sys_volatg_total);
            // The voltage group is added first and so takes index 0 in the list.
            setPacks.Add(sys_volatg);
            //设置电流
            var sys_current = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };
            // Charge current is item 0 of the current group. The Reset handler below writes
            // through bms.SystemCfgs[1].Configs[0], which relies on this position.
            var sys_charge_current = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance) { CanCalibration = true, IsTextBox = true };
            sys_charge_current.Calibration = new RelayCommand(() =>
                                                                {
                                                                    var bms = BootStrapper.Resolve<BMS>();
                                                                    var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                    var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                    var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                    if (bms.IsConnect)
                                                                    {

                                                                        Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        if (!taskManager.StopPolling(true)) return;
                                                                                                        // CalibrationChargingCurrent is the same call that
                                                                                                        // Reset uses after zeroing the value.
                                                                                                        var pf = link.CalibrationChargingCurrent(bms);
                                                                                                        taskManager.Transfer_Enqueue(pf);
                                                                                                        taskManager.ContinuePolling(true);
                                                                                                    }); 

                                                                    }
                                                                }
                                                             );
            // CanReset adds a second command to this item alongside Calibration.
            sys_charge_current.CanReset = true;
            // Reset is calibration with the value forced to zero. After polling stops, it sets the
            // stored SetValue to 0 and then sends the same CalibrationChargingCurrent frame as
            // Calibration.
            sys_charge_current.Reset = new RelayCommand(() =>
                                                             {
                                                                 var bms = BootStrapper.Resolve<BMS>();
                                                                 var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                 var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                 var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                 if (bms.IsConnect)
                                                                 {
                                                                     Task.Factory.StartNew(() =>
                                                                                               {
                                                                                                   if (!taskManager.StopPolling(true)) return;
                                                                                                   // The path [1][0] means the second group's first
                                                                                                   // item, which is this charge-current item when
                                                                                                   // bms.SystemCfgs matches the order built here. The
                                                                                                   // zero is written only after StopPolling succeeds.
                                                                                                   // For example, a typed 12 is replaced by 0 before
                                                                                                   // CalibrationChargingCurrent runs; if StopPolling
                                                                                                   // fails, the 12 stays.
                                                                                                   bms.SystemCfgs[1].Configs[0].SetValue = 0;
                                                                                                   var pf =link.CalibrationChargingCurrent(bms);
                                                                                                   taskManager.Transfer_Enqueue(pf);
                                                                                                   taskManager.ContinuePolling(true);
                                                                                               });

                                                                 }
                                                             });
            // Charge current is added first, so it takes index 0 in the current group.
            sys_current.Configs.Add(sys_charge_current);
            // Zero-current calibration is item 1, between charge (0) and discharge (2). Moving it
            // changes which item the discharge reset's index [1][2] reaches.
            var sys_curent_zero = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance) { IsTextBox = true, CanCalibration = true };
            sys_curent_zero.Calibration = new RelayCommand(() =>
                                                            {
                                                                var bms = BootStrapper.Resolve<BMS>();
                                                                var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                // Without braces, the if covers only the StartNew
                                                                // call. This item has Calibration but no Reset.
                                                                if (bms.IsConnect)
                                                                 Task.Factory.StartNew(() =>
                                                                                            {
                                                                                                if (!taskManager.StopPolling(true)) return;
                                                                                                // CurrentZeroCalibration builds the frame from the
                                                                                                // whole bms.
                                                                                                var pf = link.CurrentZeroCalibration(bms);
                                                                                                taskManager.Transfer_Enqueue(pf);
                                                                                                taskManager.ContinuePolling(true);
                                                                                            });
                                                            });
            sys_current.Configs.Add(sys_curent_zero);
            // Discharge current is item 2 of the current group, the position the discharge Reset
            // handler writes through.
            var sys_current_discharge = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance) { CanCalibration = true, IsTextBox = true };
            sys_current_discharge.Calibration = new RelayCommand(() =>
                                                                {
                                                                    var bms = BootStrapper.Resolve<BMS>();
                                                                    var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                    var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                    var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                    if (bms.IsConnect)
                                                                        Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        if (!taskManager.StopPolling(true)) return;
                                                                                                        var pf = link.CalibrationDisChargingCurrent(bms);
                                                                                                        taskManager.Transfer_Enqueue(pf);
                                                                                                        taskManager.ContinuePolling(true);
                                                                                                    });
                                                                }
                                                             );
            // Like charge current, discharge current offers both Calibration and Reset.
            sys_current_discharge.CanReset = true;
            sys_current_discharge.Reset = new RelayCommand(() =>
                                                                {
                                                                    var bms = BootStrapper.Resolve<BMS>();
                                                                    var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                    var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                    var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                    if (bms.IsConnect)
                                                                    {
                                                                        Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        if (!taskManager.StopPolling(true)) return;
                                                                                                        // Same reset pattern as charge current, at [1][2]:
                                                                                                        // the current group's third item, added after charge
                                                                                                        // and zero. The value is zeroed only once polling
                                                                                                        // has stopped, then CalibrationDisChargingCurrent
                                                                                                        // builds the frame.
                                                                                                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                                                                                                        var pf =link.CalibrationDisChargingCurrent(bms);
                                                                                                        taskManager.Transfer_Enqueue(pf);
                                                                                                        taskManager.ContinuePolling(true);
                                                                                                    });
                                                                    }
                                                                });
            // Adding discharge last gives the current group three items in the order charge, zero,
            // discharge.
            sys_current.Configs.Add(sys_current_discharge);
            // The current group is second in the list, which is the [1] in both Reset handlers.
            setPacks.Add(sys_current);
            //Bms参数设置 电池数量配置
            var sys_bms_installNum = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            // Battery count has only a Write command and no SetItemSource call, unlike the
            // start-up current, limit gear and charge-cycle items.
            var base_NUM_Setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            base_NUM_Setting.IsTextBox = true;
            base_NUM_Setting.CanWrite = true;
            base_NUM_Setting.Write = new RelayCommand(() =>
                                                            {
                                                                var bms = BootStrapper.Resolve<BMS>();
                                                                var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                if (bms.IsConnect)
                                                                {
                                                                    Task.Factory.StartNew(() =>
                                                                                               {
                                                                                                   if (!taskManager.StopPolling(true)) return;
                                                                                                   // SetNumberOfBattery receives the whole bms. The
                                                                                                   // item has no Read command.
                                                                                                   var pf = link.SetNumberOfBattery(bms);
                                                                                                   taskManager.Transfer_Enqueue(pf);
                                                                                                   taskManager.ContinuePolling(true);
                                                                                               });
                                                                }
                                                            });
            sys_bms_installNum.Configs.Add(base_NUM_Setting);
            // The battery-count group takes index 2.
            setPacks.Add(sys_bms_installNum);
            //电流运行值
            var sys_current_workaround = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            // Start-up current has both Write and Read. Write sends SetCurrentLimitParameters for
            // the whole bms, and Read sends ReadCurrentLimitParameters for the selected pack.
            var base_current_workaround = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The item is given SetItemSource(1, 1, 350) together with a text box. The arguments
            // are passed as shown.
            base_current_workaround.SetItemSource(1, 1, 350);
            base_current_workaround.CanWrite = true;
            base_current_workaround.IsTextBox = true;
            base_current_workaround.Write = new RelayCommand(() =>
                                                                  {
                                                                      var bms = BootStrapper.Resolve<BMS>();
                                                                      var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                      var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                      var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                      if (bms.IsConnect)
                                                                      {
                                                                          Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        if (!taskManager.StopPolling(true)) return;
                                                                                                        var pf = link.SetCurrentLimitParameters(bms);
                                                                                                        taskManager.Transfer_Enqueue(pf);
                                                                                                        taskManager.ContinuePolling(true);
                                                                                                    });
                                                                      }
                                                                  }
                                                                  );
            base_current_workaround.CanRead = true;
            base_current_workaround.Read = new RelayCommand(() =>
                                                                 {
                                                                     var bms = BootStrapper.Resolve<BMS>();
                                                                     var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                     var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                     var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                     if (bms.IsConnect)
                                                                     {
                                                                         Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        if (!taskManager.StopPolling(true)) return;
                                                                                                        // The read frame targets bms.SelectPack alone, while
                                                                                                        // the write above passes the whole bms.
                                                                                                        var pf = link.ReadCurrentLimitParameters(bms.SelectPack);
                                                                                                        taskManager.Transfer_Enqueue(pf);
                                                                                                        taskManager.ContinuePolling(true);
                                                                                                    });
                                                                     }
                                                                 }
                                                                   );
            // Start-up current is item 0 of its group, and limit gear follows as item 1.
            sys_current_workaround.Configs.Add(base_current_workaround);
            // This item uses the key-based constructor ("0x99_0809", localized text, 0) and takes
            // its text from GlobalMaster. Write fetches the config back through
            // GlobalMaster.GetSystemConfig with the same key, so the two strings must stay
            // identical.
            var base_limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            base_limitGear.SetItemSource(5, 1, 100);
            // The item is shown as a check box, and its BValue decides which control command Write
            // sends. It also gets SetItemSource(5, 1, 100).
            base_limitGear.IsCheckBox = true;
            base_limitGear.CanWrite = true;
            base_limitGear.Write = new RelayCommand(() =>
                                                         {
                                                             var bms = BootStrapper.Resolve<BMS>();
                                                             // Only the BMS and the task manager are resolved
                                                             // here. The frame comes from this class's
                                                             // ControlCommand, not from a CommunicationLink.
                                                             var _taskManager = BootStrapper.Resolve<TaskManager>();
                                                             if (bms.IsConnect)
                                                             {
                                                                 Task.Factory.StartNew(() =>
                                                                                            {
                                                                                                if (!_taskManager.StopPolling(true)) return;
                                                                                                // BValue is read inside the task after polling has
                                                                                                // stopped, so the value at that moment is used. True
                                                                                                // sends CloseLimitModeM and false sends
                                                                                                // OpenLimitModeM, in both cases for bms.SelectPack.
                                                                                                var pf =
                                                                                                    ControlCommand(
                                                                                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue
                                                                                                            ? ControlCategory.CloseLimitModeM
                                                                                                            : ControlCategory.OpenLimitModeM, bms.SelectPack);
                                                                                                _taskManager.Transfer_Enqueue(pf);
                                                                                                _taskManager.ContinuePolling(true);
                                                                                            });
                                                             }
                                                         }
                                                             );
            base_limitGear.CanRead = true;
            // Read sends no frame and does not touch polling. When connected, it only sets
            // DefaultStatus to true on a separate task, and this method does nothing else with
            // that flag.
            base_limitGear.Read = new RelayCommand(() =>
                                                        {
                                                            var bms = BootStrapper.Resolve<BMS>();
                                                           
                                                            if (bms.IsConnect)
                                                            {
                                                                Task.Factory.StartNew(() =>
                                                                                           {
                                                                                               DefaultStatus = true;
                                                                                           });
                                                            }
                                                        }
                                                        );
            // Limit gear joins start-up current in the same group.
            sys_current_workaround.Configs.Add(base_limitGear);
            // The start-up current group takes index 3.
            setPacks.Add(sys_current_workaround);
            //间接充电限制设置
            var sys_inter_charge = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            // Intermittent charge limit is a combo box fed by SetItemSource(75, 1, 96). It offers
            // only Write.
            var base_charge_limit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance) { IsComboBox = true };
            base_charge_limit.SetItemSource(75, 1, 96);
            base_charge_limit.CanWrite = true;
            base_charge_limit.Write = new RelayCommand(() =>
                                                        {
                                                            var bms = BootStrapper.Resolve<BMS>();
                                                            var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                            var taskManager = BootStrapper.Resolve<TaskManager>();
                                                            var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                            if (bms.IsConnect)
                                                            {
                                                                Task.Factory.StartNew(() =>
                                                                                           {
                                                                                               if (!taskManager.StopPolling(true)) return;

                                                                                               // SetCapacityReleasePercentage builds the frame from
                                                                                               // the whole bms once polling has stopped.
                                                                                               var pf = link.SetCapacityReleasePercentage(bms);
                                                                                               taskManager.Transfer_Enqueue(pf);
                                                                                               taskManager.ContinuePolling(true);
                                                                                           });
                                                            }
                                                        }
                                                          );
            sys_inter_charge.Configs.Add(base_charge_limit);
            // The intermittent-charge group takes index 4.
            setPacks.Add(sys_inter_charge);
            //设置电池参数 有读有写
            var sys_battery = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };
            // Remaining, full and design capacity are plain text items with no commands of their
            // own. Reading and writing happen for the whole group through the group-level
            // HasRead/HasWrite flags and the Read and Write commands below.
            var base_remaining_capacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance) { IsTextBox = true };
            sys_battery.Configs.Add(base_remaining_capacity);
            var base_fully_capacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance) { IsTextBox = true };
            sys_battery.Configs.Add(base_fully_capacity);
            var base_rated_capacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance) { IsTextBox = true };
            sys_battery.Configs.Add(base_rated_capacity);
            sys_battery.HasRead = true;
            sys_battery.HasWrite = true;
            // The group write is a single SetPACKCapacityInfo call on the whole bms, not one call
            // per item.
            sys_battery.Write = new RelayCommand(() =>
                                                      {
                                                          var bms = BootStrapper.Resolve<BMS>();
                                                          var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                          var taskManager = BootStrapper.Resolve<TaskManager>();
                                                          var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                          if (bms.IsConnect)
                                                          {
                                                              Task.Factory.StartNew(() =>
                                                                                         {
                                                                                             if (!taskManager.StopPolling(true)) return;
                                                                                             var pf =link.SetPACKCapacityInfo(bms);
                                                                                             taskManager.Transfer_Enqueue(pf);
                                                                                             taskManager.ContinuePolling(true);
                                                                                         });
                                                          }
                                                      }
                                                      );
            // The group read asks for capacity information for bms.SelectPack only.
            sys_battery.Read = new RelayCommand(() =>
                                                     {
                                                         var bms = BootStrapper.Resolve<BMS>();
                                                         var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                         var taskManager = BootStrapper.Resolve<TaskManager>();
                                                         var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                         if (bms.IsConnect)
                                                         {
                                                             Task.Factory.StartNew(() =>
                                                                                        {
                                                                                            if (!taskManager.StopPolling(true)) return;
                                                                                            var pf = link.GetPACKCapacityInfo(bms.SelectPack);
                                                                                            taskManager.Transfer_Enqueue(pf);
                                                                                            taskManager.ContinuePolling(true);
                                                                                        });
                                                         }
                                                     }
                                                     );
            // The capacity group takes index 5.
            setPacks.Add(sys_battery);
            //充电循环次数config
            var bms_chargnumTimes = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            // Charge-cycle count is item 0 of the group added at index 6. Its Write handler checks
            // bms.SystemCfgs[6].Configs[0], so this group must stay seventh in the list.
            var config_SetChargetimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // ushort.MaxValue is 65535.
            config_SetChargetimes.SetItemSource(0, 1, ushort.MaxValue);
            config_SetChargetimes.IsTextBox = true;
            config_SetChargetimes.CanWrite = true;
            config_SetChargetimes.Write = new RelayCommand(() =>
                                                                {
                                                                    var bms = BootStrapper.Resolve<BMS>();

                                                                    // The value is range-checked first, on the calling
                                                                    // thread, before any service is resolved. Because
                                                                    // the upper test is strict, 0 to 65534 passes. For
                                                                    // example, 65535 fails SetValue < 65535 and -1 fails
                                                                    // SetValue >= 0, and in both cases the command does
                                                                    // nothing, with no message.
                                                                    if (bms.SystemCfgs[6].Configs[0].SetValue < ushort.MaxValue && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                                                                    {
                                                                        var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                        var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                        var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                        // Without braces, this if covers only the StartNew
                                                                        // call, and like every other handler it sends
                                                                        // nothing when disconnected.
                                                                        if (bms.IsConnect)
                                                                             Task.Factory.StartNew(() =>
                                                                                                        {
                                                                                                            if (!taskManager.StopPolling(true)) return;
                                                                                                            // SetNumberOfCharges receives the whole bms once
                                                                                                            // polling has stopped.
                                                                                                            var pf =link.SetNumberOfCharges(bms);
                                                                                                            taskManager.Transfer_Enqueue(pf);
                                                                                                            taskManager.ContinuePolling(true);
                                                                                                        });
                                                                    }
                                                                }
                                                                );
            bms_chargnumTimes.Configs.Add(config_SetChargetimes);
            // The charge-cycle group takes index 6, the index the range check above reads.
            setPacks.Add(bms_chargnumTimes);
            //BMS产品信息 pack产品信息
            var bms_pack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            // Both product-info items set IsText, IsTextBox and CanWrite. There is no Read command
            // for either.
            var config_bms_productInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
                                                       {
                                                           IsText = true,
                                                           IsTextBox = true,
                                                           CanWrite = true
                                                       };
            config_bms_productInfo.Write = new RelayCommand(() =>
                                                                 {
                                                                     var bms = BootStrapper.Resolve<BMS>();
                                                                     var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                     var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                     var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                     if (bms.IsConnect)
                                                                     {
                                                                         Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        if (!taskManager.StopPolling(true)) return;
                                                                                                        // SetBMSProductInformation builds the frame for the
                                                                                                        // BMS product text from the whole bms.
                                                                                                        var pf = link.SetBMSProductInformation(bms);
                                                                                                        taskManager.Transfer_Enqueue(pf);
                                                                                                        taskManager.ContinuePolling(true);
                                                                                                    });
                                                                     }
                                                                 });
            bms_pack.Configs.Add(config_bms_productInfo);
            var config_PACK_productInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
                                                       {
                                                           IsText = true,
                                                           IsTextBox = true,
                                                           CanWrite = true
                                                       };
            config_PACK_productInfo.Write = new RelayCommand(() =>
                                                                  {
                                                                      var bms = BootStrapper.Resolve<BMS>();
                                                                      var infoConfigManage = BootStrapper.Resolve<ConfigManager>();
                                                                      var taskManager = BootStrapper.Resolve<TaskManager>();
                                                                      var link = BootStrapper.Resolve<CommunicationLink>(infoConfigManage.SelectedProtocolName);
                                                                      if (bms.IsConnect)
                                                                      {
                                                                          Task.Factory.StartNew(() =>
                                                                                                     {
                                                                                                         if (!taskManager.StopPolling(true)) return;
                                                                                                         // SetPACKProductInformation follows the same flow
                                                                                                         // for the pack product text.
                                                                                                         var pf =link.SetPACKProductInformation(bms);
                                                                                                         taskManager.Transfer_Enqueue(pf);
                                                                                                         taskManager.ContinuePolling(true);
                                                                                                     });
                                                                      }
                                                                  });
            bms_pack.Configs.Add(config_PACK_productInfo);
            // The product-information group takes index 7.
            setPacks.Add(bms_pack);
            //补偿设置 
            var vl_CompensationValue = new SystemSettingPack(BmsInstance);
            vl_CompensationValue.Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "1";
            {
                // These items use the key-based constructor, so each group's cell and resistance
                // items get distinct keys such as "CompensationValue1Cell". The cell item is a
                // combo box fed by SetItemSource(1, 1, 16).
                var pack_common = new SystemConfig("CompensationValue1Cell", ResourceManager.Current.GetStringResourceByKey("Cell"), 0);
                pack_common.IsComboBox = true;
                pack_common.SetItemSource(1, 1, 16);
                vl_CompensationValue.Configs.Add(pack_common);
                // The $ prefix has no placeholders, so the key is the literal text.
                pack_common = new SystemConfig($"CompensationValue1Resistance", ResourceManager.Current.GetStringResourceByKey("Resistance"), 0);
                pack_common.IsTextBox = true;
                vl_CompensationValue.Configs.Add(pack_common);
            }
            vl_CompensationValue.HasRead = true;
            // The frame is built as soon as the command executes, by passing null to the
            // command-code method on the calling thread, and is then handed to
            // GlobalMaster.CheckConnect2TransferEnqueue. Unlike the other groups, this code
            // neither resolves services nor stops and resumes polling itself.
            vl_CompensationValue.Read = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(C_0xF0H(null)));
            vl_CompensationValue.HasWrite = true;
            vl_CompensationValue.Write = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(C_0xF1H(null)));
            setPacks.Add(vl_CompensationValue);
            //补偿设置 
            vl_CompensationValue = new SystemSettingPack(BmsInstance);
            vl_CompensationValue.Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "2";
            {
                var pack_common = new SystemConfig("CompensationValue2Cell", ResourceManager.Current.GetStringResourceByKey("Cell"), 0);
                // Here SetItemSource is called before IsComboBox, the reverse of group 1. Both
                // properties end up set the same way.
                pack_common.SetItemSource(1, 1, 16);
                pack_common.IsComboBox = true;
                vl_CompensationValue.Configs.Add(pack_common);
                pack_common = new SystemConfig($"CompensationValue2Resistance", ResourceManager.Current.GetStringResourceByKey("Resistance"), 0);
                pack_common.IsTextBox = true;
                vl_CompensationValue.Configs.Add(pack_common);
            }
            vl_CompensationValue.HasRead = true;
            // Group 2 pairs read 0xF2 with write 0xF3, following the same even-read, odd-write
            // pattern as group 1.
            vl_CompensationValue.Read = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(C_0xF2H(null)));
            vl_CompensationValue.HasWrite = true;
            vl_CompensationValue.Write = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(C_0xF3H(null)));
            setPacks.Add(vl_CompensationValue);
            //补偿设置 
            vl_CompensationValue = new SystemSettingPack(BmsInstance);
            // The third group's title gets the suffix "3", and its keys use the digit 3 so they
            // stay separate from groups 1 and 2.
            vl_CompensationValue.Title = ResourceManager.Current.GetStringResourceByKey("CompensationValue") + "3";
            {
                var pack_common = new SystemConfig("CompensationValue3Cell", ResourceManager.Current.GetStringResourceByKey("Cell"), 0);
                pack_common.SetItemSource(1, 1, 16);
                pack_common.IsComboBox = true;
                vl_CompensationValue.Configs.Add(pack_common);
                pack_common = new SystemConfig($"CompensationValue3Resistance", ResourceManager.Current.GetStringResourceByKey("Resistance"), 0);
                pack_common.IsTextBox = true;
                vl_CompensationValue.Configs.Add(pack_common);
            }
            vl_CompensationValue.HasRead = true;
            // Group 3 completes the pattern with read 0xF4 and write 0xF5.
            vl_CompensationValue.Read = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(C_0xF4H(null)));
            vl_CompensationValue.HasWrite = true;
            vl_CompensationValue.Write = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(C_0xF5H(null)));
            setPacks.Add(vl_CompensationValue);
            // Returns the eleven groups in the order added. Handlers that index bms.SystemCfgs by
            // number depend on this order.
            return setPacks;
        }

    }
}
