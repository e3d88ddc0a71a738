/*
 * Builds the settings pages for this protocol class: the rows of the voltage form and an ordered
 * list of setting groups, each holding fields and the read, write, calibrate, reset or connect
 * commands bound to them. Most commands take one path. They resolve the BMS, the TaskManager and
 * often the CommunicationLink named by the selected protocol at click time. If the BMS is
 * connected, they start a thread-pool task that stops polling, enqueues one SendPack and resumes
 * polling. The commands read their inputs back from SystemCfgs by fixed group and field positions,
 * so those positions depend on the order in which groups are added to the returned list. The
 * Bluetooth, SSID and network frames are assembled in place around command 0x67, the lock group
 * uses builders in this class, and the module group's write stores its fields in a local SQLite
 * table instead of sending a frame.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Converter;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS004_OT005_RN_UART_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：AnalyseData 的注释：0xD1 为单颗电池过压，0xD5 为单颗电池欠压，0xD7 为 ACIN 电流；0xD3 的注释与 0xD1 相同，按命令码称呼。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Four rows are passed in order. The 0xD3 row is the only one labelled through
            // GroupTitle(0xD3, 0) rather than a text key. The boolean in each tuple is handed to
            // VoltageRows unchanged: false for the first and last rows, true for the middle two,
            // so keep each flag with its row when reordering.
            return VoltageRows((Text("DT_OVERCHARGE_GUARD"), false), (GroupTitle(0xD3, 0), true), (Text("DT_OVERDISCHARGE_GUARD"), true),
                (Text("ACin", "Current"), false));
        }

        /// <summary>
        /// Adds fourteen groups in this order: voltage 0, current 1, battery count 2, start-up
        /// current 3, intermittent charge 4, capacity 5, cycle count 6, product info 7, RN module
        /// 8, B35 serial 9, Bluetooth 10, SSID 11, network connect 12, lock protection 13. The
        /// commands below index SystemCfgs with these positions, for example SystemCfgs[6] for the
        /// cycle count and SystemCfgs[12] for the network fields. Inserting, removing or moving a
        /// datas.Add call shifts every later index, and those commands then read the wrong fields.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            ObservableCollection<SystemSettingPack> datas = new ObservableCollection<SystemSettingPack>();
            // A SystemSettingPack is one titled group. Its Configs list is the ordered field list
            // that the Configs[n] lookups in the commands index into, so a field's position within
            // its group matters as much as the group's position.
            SystemSettingPack sysCfg0 = new SystemSettingPack(this.BmsInstance);
            sysCfg0.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // IsTextBox with CanCalibration gives an entry field with a calibrate button. This
            // field gets no read or write command, and its only action is the calibration frame
            // below.
            SystemConfig sysCfg0_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance);
            sysCfg0_0.IsTextBox = true;
            sysCfg0_0.CanCalibration = true;
            // Dependencies are resolved each time the button is pressed, not when the page is
            // built, so the CommunicationLink follows whatever cfg.SelectedProtocolName names at
            // that moment. When the BMS is not connected, the click does nothing and shows no
            // message.
            sysCfg0_0.Calibration = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        // The serial exchange runs on a thread-pool task, so the button handler
                        // returns at once. A frame is built, queued and polling resumed only when
                        // StopPolling(true) returns true. If it returns false, nothing is sent and
                        // this code does not call ContinuePolling.
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // The calibration builder receives the whole BMS object rather
                                // than this SystemConfig, so the frame is built from the BMS state
                                // as it stands when the task runs, not as it was when the button
                                // was clicked.
                                SendPack pack = CurrentComLink.CalibrationReferenceVoltage(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false
                );
            sysCfg0.Configs.Add(sysCfg0_0);

            SystemConfig sysCfg0_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance);
            sysCfg0_1.IsTextBox = true;
            sysCfg0_1.CanCalibration = true;
            // Same calibrate-only pattern as the reference voltage field, but the frame comes from
            // CalibrationTotalVoltage. The two voltage fields sit at Configs[0] and Configs[1] of
            // group 0.
            sysCfg0_1.Calibration = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.CalibrationTotalVoltage(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false
                );
            sysCfg0.Configs.Add(sysCfg0_1);


            // The voltage group is added first, so it is SystemCfgs[0]. Everything added after it
            // is counted from here.
            datas.Add(sysCfg0);
            SystemSettingPack sysCfg1 = new SystemSettingPack(this.BmsInstance);
            sysCfg1.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // The charge-current field is the first field of the current group,
            // SystemCfgs[1].Configs[0]. It has both a calibrate button and a reset button, and
            // both send a CalibrationChargingCurrent frame.
            SystemConfig sysCfg1_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance);
            sysCfg1_0.CanCalibration = true;
            sysCfg1_0.IsTextBox = true;
            sysCfg1_0.Calibration = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.CalibrationChargingCurrent(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false
                );
            sysCfg1_0.CanReset = true;
            // Reset is built like the calibrate command, but the field value is changed before the
            // frame is built. That change happens inside the task, after polling has been stopped
            // successfully.
            sysCfg1_0.Reset = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // The field is zeroed first and the same
                                // CalibrationChargingCurrent frame is built afterwards, so a
                                // builder that reads this field from the BMS sees 0. The field
                                // keeps 0 afterwards and this code never restores the value the
                                // user typed. If StopPolling fails, the field is left untouched.
                                current.SystemCfgs[1].Configs[0].SetValue = 0;
                                SendPack pack = CurrentComLink.CalibrationChargingCurrent(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg1.Configs.Add(sysCfg1_0);

            // The zero-current field, SystemCfgs[1].Configs[1], only calibrates, through
            // CurrentZeroCalibration. It has no reset button because no value is forced before
            // sending.
            SystemConfig sysCfg1_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance);
            sysCfg1_1.IsTextBox = true;
            sysCfg1_1.CanCalibration = true;
            sysCfg1_1.Calibration = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {

                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.CurrentZeroCalibration(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false
                );
            sysCfg1.Configs.Add(sysCfg1_1);

            // The discharge-current field is the third field added to the current group, at index
            // 2. Its calibrate and reset commands mirror the charge-current pair but use
            // CalibrationDisChargingCurrent.
            SystemConfig sysCfg1_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance);
            sysCfg1_2.CanCalibration = true;
            sysCfg1_2.IsTextBox = true;
            sysCfg1_2.Calibration = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.CalibrationDisChargingCurrent(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false
                );
            sysCfg1_2.CanReset = true;
            sysCfg1_2.Reset = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Configs[2] is the discharge field because the current group adds
                                // charge (0), zero (1) and discharge (2) in that order. Adding a
                                // field earlier in the group would make this reset zero the wrong
                                // value.
                                current.SystemCfgs[1].Configs[2].SetValue = 0;
                                SendPack pack = CurrentComLink.CalibrationDisChargingCurrent(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg1.Configs.Add(sysCfg1_2);


            datas.Add(sysCfg1);

            SystemSettingPack sysCfg2 = new SystemSettingPack(this.BmsInstance);
            sysCfg2.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // The battery-count group has a single writable text field. Its write frame comes from
            // SetNumberOfBattery, built from the BMS object, and no read command is attached.
            SystemConfig sysCfg2_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance);
            sysCfg2_0.IsTextBox = true;
            sysCfg2_0.CanWrite = true;
            sysCfg2_0.Write=new RelayCommand(
            () =>
            {
                BMS current = BootStrapper.Resolve<BMS>();
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                if (current.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (taskManager.StopPolling(true))
                        {
                            SendPack pack = CurrentComLink.SetNumberOfBattery(current);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }, false);
            sysCfg2.Configs.Add(sysCfg2_0);
            datas.Add(sysCfg2);

            //小电流设置
            SystemSettingPack sysCfg8 = new SystemSettingPack(this.BmsInstance);
            sysCfg8.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"); ;
            // The start-up current field has a Write built from the whole BMS
            // (SetCurrentLimitParameters) and a Read built only from current.SelectPack
            // (ReadCurrentLimitParameters). This method only queues the read request; it does not
            // handle the reply.
            SystemConfig sysCfg8_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
            sysCfg8_0.SetItemSource(1, 1, 350);
            sysCfg8_0.CanWrite = true;
            sysCfg8_0.IsTextBox = true;
            sysCfg8_0.Write = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.SetCurrentLimitParameters(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg8_0.CanRead = true;
            sysCfg8_0.Read = new RelayCommand(
                () =>{
                        BMS current = BootStrapper.Resolve<BMS>();
                       ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                // Read requests here pass current.SelectPack, the value the lock
                                // group's GetSystemLockData takes as its address byte. Write
                                // requests pass the whole BMS object.
                                SendPack pack = CurrentComLink.ReadCurrentLimitParameters(current.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg8.Configs.Add(sysCfg8_0);

            // This field uses a different constructor: a lookup key "0x99_0809", a label from
            // GlobalMaster and 0, with no BmsInstance. Its Write command finds the field again
            // through GlobalMaster.GetSystemConfig with the same key, so the two strings must stay
            // identical or the lookup fails.
            SystemConfig sysCfg8_1 = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            sysCfg8_1.SetItemSource(5, 1, 100);
            // IsCheckBox makes this field a checkbox, and its Write reads the field's BValue. The
            // SetItemSource call above is kept alongside it.
            sysCfg8_1.IsCheckBox= true;
            sysCfg8_1.CanWrite = true;
            // This Write does not use CommunicationLink, so it resolves only the BMS and the
            // TaskManager.
            sysCfg8_1.Write = new RelayCommand(
             () =>
             {
                 BMS current = BootStrapper.Resolve<BMS>();
                 TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                 if (current.IsConnect)
                 {
                     Task.Factory.StartNew(() =>
                     {
                         if (taskManager.StopPolling(true))
                         {
                             // The checkbox state picks the control code. When BValue is true,
                             // 0x08 is cast to ControlCategory; when it is false, 0x09 is. The
                             // frame comes from this class's ControlCommand for the selected pack.
                             SendPack pack = this.ControlCommand((ControlCategory)(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? 0x08 : 0x09), current.SelectPack);
                             taskManager.Transfer_Enqueue(pack);
                             taskManager.ContinuePolling(true);
                         }
                     });
                 }
             }, false);
            sysCfg8_1.CanRead = true;
            sysCfg8_1.Read = new RelayCommand(
             () =>
             {
                 // Read sends no frame and does not stop or resume polling. When connected, it
                 // only sets DefaultStatus to true from a thread-pool task, so that property is
                 // set off the UI thread.
                 if (BootStrapper.Resolve<BMS>().IsConnect)
                 {
                     Task.Factory.StartNew(() =>
                     {
                         this.DefaultStatus = true;
                     });
                 }
             }, false);
            sysCfg8.Configs.Add(sysCfg8_1);
            datas.Add(sysCfg8);

            //间歇充电设置
            SystemSettingPack sysCfg9 = new SystemSettingPack(this.BmsInstance);
            sysCfg9.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"); ;
            SystemConfig sysCfg9_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BmsInstance);
            // The intermittent charge limit is a combo box rather than a text box. Its only
            // command is a write through SetCapacityReleasePercentage, built from the BMS object.
            sysCfg9_0.IsComboBox = true;
            sysCfg9_0.SetItemSource(75, 1, 96);
            sysCfg9_0.CanWrite = true;
            sysCfg9_0.Write = new RelayCommand(
               () =>
               {
                   BMS current = BootStrapper.Resolve<BMS>();
                   ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                   TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                   CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                   if (current.IsConnect)
                   {
                       Task.Factory.StartNew(() =>
                       {
                           if (taskManager.StopPolling(true))
                           {
                               SendPack pack = CurrentComLink.SetCapacityReleasePercentage(current);
                               taskManager.Transfer_Enqueue(pack);
                               taskManager.ContinuePolling(true);
                           }
                       });
                   }
               }, false);
            sysCfg9.Configs.Add(sysCfg9_0);
            // Intermittent charge is added before the capacity group even though that group's
            // variable name carries a higher number, so the order of datas.Add, not the variable
            // names, fixes the SystemCfgs positions.
            datas.Add(sysCfg9);
            SystemSettingPack sysCfg3 = new SystemSettingPack(this.BmsInstance);
            sysCfg3.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            SystemConfig sysCfg3_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance);
            sysCfg3_0.IsTextBox = true;
            sysCfg3.Configs.Add(sysCfg3_0);

            SystemConfig sysCfg3_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance);
            sysCfg3_1.IsTextBox = true;
            sysCfg3.Configs.Add(sysCfg3_1);

            SystemConfig sysCfg3_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance);
            sysCfg3_2.IsTextBox = true;
            sysCfg3.Configs.Add(sysCfg3_2);
            // The capacity group puts Read and Write on the group instead of on its fields. One
            // SetPACKCapacityInfo frame covers all three text fields, and one GetPACKCapacityInfo
            // request reads them.
            sysCfg3.HasRead = true;
            sysCfg3.HasWrite = true;
            sysCfg3.Write = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.SetPACKCapacityInfo(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg3.Read = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.GetPACKCapacityInfo(current.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            datas.Add(sysCfg3);

            SystemSettingPack sysCfg4 = new SystemSettingPack(this.BmsInstance);
            sysCfg4.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            SystemConfig sysCfg4_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
            sysCfg4_0.SetItemSource(0, 1, 65535);
            sysCfg4_0.IsTextBox = true;
            sysCfg4_0.CanWrite = true;
            sysCfg4_0.Write = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    // The range check reads SystemCfgs[6].Configs[0], the only field of the cycle
                    // group. Values 0 through 65534 pass; 65535 or any negative value makes the
                    // click do nothing, with no notice. The check runs on the calling thread
                    // before the connection test and before any task starts.
                    if (current.SystemCfgs[6].Configs[0].SetValue < 65535 && current.SystemCfgs[6].Configs[0].SetValue >= 0)
                    {
                        ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                        if (current.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                if (taskManager.StopPolling(true))
                                {
                                    SendPack pack = CurrentComLink.SetNumberOfCharges(current);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling(true);
                                }
                            });
                        }
                    }
                }, false
                );
            sysCfg4.Configs.Add(sysCfg4_0);
            datas.Add(sysCfg4);
            //产品信息 B35
            SystemSettingPack sysCfg5 = new SystemSettingPack(this.BmsInstance);
            sysCfg5.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            // The product info group has two free-text fields, each with its own Write and no
            // Read. The first field sends SetBMSProductInformation and the second sends
            // SetPACKProductInformation, both built from the whole BMS.
            SystemConfig sysCfg5_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance);
            sysCfg5_0.IsText = true;
            sysCfg5_0.IsTextBox = true;
            sysCfg5_0.CanWrite = true;
            sysCfg5_0.Write = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.SetBMSProductInformation(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg5.Configs.Add(sysCfg5_0);
            SystemConfig sysCfg5_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance);
            sysCfg5_1.IsText = true;
            sysCfg5_1.IsTextBox = true;
            sysCfg5_1.CanWrite = true;
            sysCfg5_1.CanWrite = true;
            sysCfg5_1.Write = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.SetPACKProductInformation(current);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg5.Configs.Add(sysCfg5_1);
            datas.Add(sysCfg5);
            //产品信息 RN
            ConfigManager cfgManager = BootStrapper.Resolve<ConfigManager>();


            // Groups 8 through 12 are created with IsHide set but are still added to datas. They
            // therefore keep their positions, and the lock group after them stays at index 13.
            SystemSettingPack sysCfg55 = new SystemSettingPack(this.BmsInstance);
            sysCfg55.IsHide = true;
            sysCfg55.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            SystemConfig sysCfg55_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, this.BmsInstance);
            sysCfg55_0.IsText = true;
            sysCfg55_0.IsTextBox = true;
            sysCfg55.Configs.Add(sysCfg55_0);
            SystemConfig sysCfg55_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, this.BmsInstance);
            sysCfg55_1.IsText = true;
            sysCfg55_1.IsTextBox = true;
            sysCfg55.Configs.Add(sysCfg55_1);
            SystemConfig sysCfg55_2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, this.BmsInstance);
            sysCfg55_2.IsText = true;
            sysCfg55_2.IsTextBox = true;
            sysCfg55.Configs.Add(sysCfg55_2);
            // The license, rssi, ssid and password labels are literal strings, not looked up
            // through ResourceManager like the three labels before them.
            SystemConfig sysCfg55_3 = new SystemConfig("license", 0, this.BmsInstance);
            sysCfg55_3.IsText = true;
            sysCfg55_3.IsTextBox = true;
            sysCfg55.Configs.Add(sysCfg55_3);
            SystemConfig sysCfg55_4 = new SystemConfig("rssi", 0, this.BmsInstance);
            sysCfg55_4.IsText = true;
            sysCfg55_4.IsTextBox = true;
            sysCfg55.Configs.Add(sysCfg55_4);
            SystemConfig sysCfg55_5 = new SystemConfig("ssid", 0, this.BmsInstance);
            sysCfg55_5.IsText = true;
            sysCfg55_5.IsTextBox = true;
            sysCfg55.Configs.Add(sysCfg55_5);
            SystemConfig sysCfg55_6 = new SystemConfig("password", 0, this.BmsInstance);
            sysCfg55_6.IsText = true;
            sysCfg55_6.IsTextBox = true;
            sysCfg55.Configs.Add(sysCfg55_6);
            // This group's Read sends GetSpecialPara for the selected pack. Its Write never
            // contacts the BMS and instead stores the current field contents in SQLite.
            sysCfg55.HasRead = true;
            sysCfg55.HasWrite = true;

            sysCfg55.Read = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.GetSpecialPara(current.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);

            //保存RN数据到数据库

            sysCfg55.Write = new RelayCommand(
                () =>
                {
                    // This Write runs directly in the command body, without the connection check
                    // or worker task the other commands use, so it also runs when no BMS is
                    // connected. CREATE TABLE IF NOT EXISTS makes this first statement a no-op
                    // once the table exists. The table has an autoincrement Id, a date column and
                    // six VARCHAR(80) NOT NULL text columns.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                    sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                    sb.AppendLine("`date_time` DATE NOT NULL,");
                    sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`License` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                    sb.AppendLine(");");

                    SQLiteHelper.ExecuteNonQuery(sb.ToString());


                    StringBuilder sb2 = new StringBuilder();
                    sb2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                    // date_time is the local time at the click, in 24-hour yyyy-MM-dd HH:mm:ss
                    // form, quoted as the first value. The INSERT column list and the order of the
                    // seven value lines must match.
                    sb2.AppendLine(string.Format("'{0:yyyy-MM-dd HH:mm:ss}',", DateTime.Now));
                    // Values come from SystemCfgs[8], the module group, at Configs[1] through
                    // Configs[6]; Configs[0], the module status, is not stored. A null value
                    // becomes an empty string, which satisfies the NOT NULL columns. Every single
                    // quote is doubled so the text stays inside its SQL literal: ab'c is written
                    // as 'ab''c'.
                    sb2.AppendLine("'" + (this.BmsInstance.SystemCfgs[8].Configs[1].SetStrValue ?? string.Empty).Replace("'", "''") + "',"); // MacAddress
                    sb2.AppendLine("'" + (this.BmsInstance.SystemCfgs[8].Configs[2].SetStrValue ?? string.Empty).Replace("'", "''") + "',"); // FirmwareVersion
                    sb2.AppendLine("'" + (this.BmsInstance.SystemCfgs[8].Configs[3].SetStrValue ?? string.Empty).Replace("'", "''") + "',"); // License
                    sb2.AppendLine("'" + (this.BmsInstance.SystemCfgs[8].Configs[4].SetStrValue ?? string.Empty).Replace("'", "''") + "',"); // rssi
                    sb2.AppendLine("'" + (this.BmsInstance.SystemCfgs[8].Configs[5].SetStrValue ?? string.Empty).Replace("'", "''") + "',"); // ssid
                    sb2.AppendLine("'" + (this.BmsInstance.SystemCfgs[8].Configs[6].SetStrValue ?? string.Empty).Replace("'", "''") + "'"); // Password
                    sb2.AppendLine(");");

                    // ExecuteNonQuery returns the affected row count. One inserted row gives 1 and
                    // the success notice, and 0 shows the Fault notice. The notices are shown
                    // straight from the command body, with no dispatcher call.
                    if (SQLiteHelper.ExecuteNonQuery(sb2.ToString()) > 0)
                    {
                        Notice.Show(
                            ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"),
                            ResourceManager.Current.GetStringResourceByKey("WriteParameter"),
                            3,
                            MessageBoxIcon.Success);
                    }
                    else
                    {
                        Notice.Show(
                            ResourceManager.Current.GetStringResourceByKey("Fault"),
                            ResourceManager.Current.GetStringResourceByKey("WriteParameter"),
                            3,
                            MessageBoxIcon.Error);
                    }
                }, false);
            datas.Add(sysCfg55);



            //B35SN
            SystemSettingPack sysCfg56 = new SystemSettingPack(this.BmsInstance);
            sysCfg56.IsHide = true;
            sysCfg56.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig sysCfg56_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, this.BmsInstance);
            sysCfg56_0.IsText = true;
            sysCfg56_0.IsTextBox = true;
            sysCfg56.Configs.Add(sysCfg56_0);

            sysCfg56.HasRead = true;
            // The B35 serial group reads through GetCloudKey for the selected pack and writes
            // through SetCloudKey, built from the whole BMS.
            sysCfg56.Read = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (taskManager.StopPolling(true))
                            {
                                SendPack pack = CurrentComLink.GetCloudKey(current.SelectPack);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            }
                        });
                    }
                }, false);
            sysCfg56.HasWrite = true;
            sysCfg56.Write= new RelayCommand(
                () =>{
                        BMS current = BootStrapper.Resolve<BMS>();
                        ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                        if (current.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // SystemCfgs[9].Configs[0] is the single serial field. A value
                                // longer than 13 characters, for example 14, raises LengthErr and
                                // returns before polling is stopped, so nothing is paused or sent.
                                // Exactly 13 characters passes.
                                if (current.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                                {
                                    // The check runs inside a thread-pool task, so the notice is
                                    // marshalled to the WPF UI thread with CheckBeginInvokeOnUI,
                                    // which the dispatcher requires for UI work. The return that
                                    // follows ends the task without waiting for the notice.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(
                                            ResourceManager.Current.GetStringResourceByKey("LengthErr"),
                                            ResourceManager.Current.GetStringResourceByKey("写入参数"),
                                            3,
                                            MessageBoxIcon.Error);
                                    });
                                    return;
                                }
                                if (taskManager.StopPolling(true))
                                {
                                    SendPack pack = CurrentComLink.SetCloudKey(current);
                                    taskManager.Transfer_Enqueue(pack);
                                    taskManager.ContinuePolling(true);
                                }
                            });
                        }
                    }, false);
            datas.Add(sysCfg56);

            SystemSettingPack sysCfg57 = new SystemSettingPack(this.BmsInstance);
            sysCfg57.IsHide = true;
            sysCfg57.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig sysCfg57_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, this.BmsInstance);
            sysCfg57_0.IsText = true;
            sysCfg57_0.IsTextBox = true;
            sysCfg57.Configs.Add(sysCfg57_0);
            SystemConfig sysCfg57_1 = new SystemConfig("rssi", 0, this.BmsInstance);
            sysCfg57_1.IsText = true;
            sysCfg57_1.IsTextBox = true;
            sysCfg57.Configs.Add(sysCfg57_1);
            sysCfg57.HasRead = true;
            sysCfg57.Read = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // SystemCfgs[10] is the Bluetooth group. An empty or null name is
                            // refused.
                            if (string.IsNullOrEmpty(current.SystemCfgs[10].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(
                                       ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"),
                                       ResourceManager.Current.GetStringResourceByKey("读取参数"),
                                       3,
                                       MessageBoxIcon.Error);
                                });
                                return;
                            }
                            // If polling cannot be stopped, the task ends here, no frame is queued
                            // and ContinuePolling is not called.
                            if (!taskManager.StopPolling(true)) return;

                            // This command assembles its frame here rather than through
                            // CommunicationLink. The command byte is 0x67, and the payload is one
                            // length byte followed by the ASCII name.
                            SendPack pack = new SendPack();
                            byte cmd;
                            cmd = 0x67;
                            string context = current.SystemCfgs[10].Configs[0].SetStrValue;
                            byte[] para;
                            // para is sized from context.Length, and Encoding.ASCII replaces
                            // non-ASCII characters with '?'. For a plain ASCII name the copied
                            // bytes fill para exactly: "AB1" gives {3, 0x41, 0x42, 0x31}. The
                            // length is cast to byte, so a 256-character name would be sent with
                            // length byte 0.
                            para = new byte[context.Length + 1];
                            para[0] = (byte)context.Length;
                            byte[] context_byte = Encoding.ASCII.GetBytes(context);
                            Array.Copy(context_byte, 0, para, 1, context_byte.Length);
                            // GenB35CMD wraps the payload with sub-code 0xf04. The SSID request
                            // uses 0xf05 and the network connect 0xf03, all sent under command
                            // 0x67. GenCommand adds current.Adr, whereas the CommunicationLink
                            // requests above use current.SelectPack or the whole BMS.
                            var cmdList = GenB35CMD(para, 0xf04);
                            byte[] send_command = GenCommand(cmdList, current.Adr, cmd);
                            pack.Command = send_command;
                            pack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(pack);

                            // After queuing, the task keeps polling stopped for a fixed 3000 ms
                            // before resuming. The three 0x67 requests all use this wait; the
                            // CommunicationLink-based commands resume polling immediately after
                            // enqueueing.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
            datas.Add(sysCfg57);

            SystemSettingPack sysCfg58 = new SystemSettingPack(this.BmsInstance);
            sysCfg58.IsHide = true;
            sysCfg58.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig sysCfg58_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, this.BmsInstance);
            sysCfg58_0.IsText = true;
            sysCfg58_0.IsTextBox = true;
            sysCfg58.Configs.Add(sysCfg58_0);
            SystemConfig sysCfg58_1 = new SystemConfig("rssi", 0, this.BmsInstance);
            sysCfg58_1.IsText = true;
            sysCfg58_1.IsTextBox = true;
            sysCfg58.Configs.Add(sysCfg58_1);
            sysCfg58.HasRead = true;
            sysCfg58.Read = new RelayCommand(
               () =>
               {
                   BMS current = BootStrapper.Resolve<BMS>();
                   ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                   TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                   CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                   if (current.IsConnect)
                   {
                       Task.Factory.StartNew(() =>
                       {
                           // This is the same sequence as the Bluetooth request, but it reads
                           // SystemCfgs[11], the SSID group, and uses sub-code 0xf05. An empty
                           // SSID shows PleaseInput followed by the SSID label.
                           if (string.IsNullOrEmpty(current.SystemCfgs[11].Configs[0].SetStrValue))
                           {
                               DispatcherHelper.CheckBeginInvokeOnUI(() =>
                               {
                                   Notice.Show(
                                      ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"),
                                      ResourceManager.Current.GetStringResourceByKey("读取参数"),
                                      3,
                                      MessageBoxIcon.Error);
                               });
                               return;
                           }
                           if (!taskManager.StopPolling(true)) return;

                           SendPack pack = new SendPack();
                           byte cmd;
                           cmd = 0x67;
                           string context = current.SystemCfgs[11].Configs[0].SetStrValue;
                           byte[] para;
                           para = new byte[context.Length + 1];
                           para[0] = (byte)context.Length;
                           byte[] context_byte = Encoding.ASCII.GetBytes(context);
                           Array.Copy(context_byte, 0, para, 1, context_byte.Length);
                           var cmdList = GenB35CMD(para, 0xf05);
                           byte[] send_command = GenCommand(cmdList, current.Adr, cmd);
                           pack.Command = send_command;
                           pack.Cmd = cmd;
                           taskManager.Transfer_Enqueue(pack);
                           Thread.Sleep(3000);

                           taskManager.ContinuePolling(true);
                       });
                   }
               }, false);
            datas.Add(sysCfg58);

            SystemSettingPack sysCfg59 = new SystemSettingPack(this.BmsInstance);
            sysCfg59.IsHide = true;
            sysCfg59.Title = "Connect Network";
            SystemConfig sysCfg59_0 = new SystemConfig("ssid", 0, this.BmsInstance);
            sysCfg59_0.IsText = true;
            sysCfg59_0.IsTextBox = true;
            sysCfg59.Configs.Add(sysCfg59_0);
            SystemConfig sysCfg59_1 = new SystemConfig("password", 0, this.BmsInstance);
            sysCfg59_1.IsText = true;
            sysCfg59_1.IsTextBox = true;
            sysCfg59.Configs.Add(sysCfg59_1);

            sysCfg59.HasConnect = true;
            sysCfg59.Connect = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink CurrentComLink = BootStrapper.Resolve<CommunicationLink>(cfg.SelectedProtocolName);
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Both network fields are required. An empty ssid
                            // (SystemCfgs[12].Configs[0]) is reported first, and the password
                            // (Configs[1]) is checked only when the ssid is present, so each click
                            // shows at most one notice.
                            if (string.IsNullOrEmpty(current.SystemCfgs[12].Configs[0].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(
                                       ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid",
                                       "Connect Network",
                                       3,
                                       MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (string.IsNullOrEmpty(current.SystemCfgs[12].Configs[1].SetStrValue))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(
                                       ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password",
                                       "Connect Network",
                                       3,
                                       MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;

                            SendPack pack = new SendPack();
                            byte cmd;
                            cmd = 0x67;
                            string ssid = current.SystemCfgs[12].Configs[0].SetStrValue;
                            string pwd = current.SystemCfgs[12].Configs[1].SetStrValue;
                            byte[] para;
                            // The payload holds two length-prefixed strings, so it needs two extra
                            // bytes. Example: ssid "ab" and password "xyz" give a 7-byte array {2,
                            // 'a', 'b', 3, 'x', 'y', 'z'}.
                            para = new byte[ssid.Length + pwd.Length + 2];
                            para[0] = (byte)ssid.Length;
                            byte[] context_byte = Encoding.ASCII.GetBytes(ssid);
                            Array.Copy(context_byte, 0, para, 1, context_byte.Length);
                            // The password length byte goes directly after the SSID bytes, at
                            // ssid.Length + 1, and the password bytes start at ssid.Length + 2.
                            // These offsets rely on the ASCII encoding of the SSID producing
                            // exactly ssid.Length bytes.
                            para[ssid.Length + 1] = (byte)pwd.Length;
                            byte[] context_byte2 = Encoding.ASCII.GetBytes(pwd);
                            Array.Copy(context_byte2, 0, para, ssid.Length + 2, context_byte2.Length);
                            var cmdList = GenB35CMD(para, 0xf03);
                            byte[] send_command = GenCommand(cmdList, current.Adr, cmd);
                            pack.Command = send_command;
                            pack.Cmd = cmd;
                            taskManager.Transfer_Enqueue(pack);
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
            datas.Add(sysCfg59);

            SystemSettingPack sysCfg6 = new SystemSettingPack(this.BmsInstance);
            sysCfg6.Title = ResourceManager.Current.GetStringResourceByKey("SystemLockProtectParam");
            // The lock group has sixteen text fields in pairs: a Threshold and a DelayTime for
            // each of eight keys. Thresholds are in mV for CellOV and CellUV, in A for CHGOC and
            // DSGOC, and in ℃ for the four temperature keys; delays are in s. Each label joins two
            // resource strings and adds the unit, and the fields are read through SystemCfgs[13]
            // by position.
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CellOV", "Threshold") + "(mV)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CellOV", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });

            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CellUV", "Threshold") + "(mV)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CellUV", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });

            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CHGOC", "Threshold") + "(A)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CHGOC", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("DSGOC", "Threshold") + "(A)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("DSGOC", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });

            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CHGOT", "Threshold") + "(℃)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CHGOT", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("DSGOT", "Threshold") + "(℃)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("DSGOT", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });

            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CHGUT", "Threshold") + "(℃)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("CHGUT", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("DSGUT", "Threshold") + "(℃)", 0, this.BmsInstance) { IsTextBox = true });
            sysCfg6.Configs.Add(new SystemConfig(GlobalMaster.GetStringResourceByKey("DSGUT", "DelayTime") + "(s)", 0, this.BmsInstance) { IsTextBox = true });

            sysCfg6.HasRead = true;
            // The three lock commands build frames with this class's own methods instead of
            // CommunicationLink, so they resolve only the BMS and the TaskManager.
            sysCfg6.Read = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The lock commands wait a fixed 500 ms before polling resumes.
                            if (!taskManager.StopPolling(true)) return;
                            // The read request is addressed with current.SelectPack, the same
                            // selection the other read commands use.
                            SendPack pack = GetSystemLockData(current.SelectPack);
                            taskManager.Transfer_Enqueue(pack);
                            Thread.Sleep(500);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);

            sysCfg6.HasWrite = true;
            sysCfg6.Write = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The write frame is built from the whole BMS object, then goes
                            // through the same stop, enqueue, 500 ms wait and resume sequence as
                            // the read.
                            SendPack pack = SetSystemLockData(current);
                            taskManager.Transfer_Enqueue(pack);
                            Thread.Sleep(500);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
            sysCfg6.HasConnect = true;
            // ConnectTitle relabels this group's connect button as Unlock. The network group above
            // uses HasConnect too but does not set ConnectTitle in this code.
            sysCfg6.ConnectTitle = "Unlock";
            sysCfg6.Connect = new RelayCommand(
                () =>
                {
                    BMS current = BootStrapper.Resolve<BMS>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    if (current.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) return;
                            // The unlock frame is built from the whole BMS. Like the read and
                            // write, it is queued only after StopPolling succeeds.
                            SendPack pack = SetSystemUnlock(current);
                            taskManager.Transfer_Enqueue(pack);
                            Thread.Sleep(500);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }, false);
            datas.Add(sysCfg6);
            return datas;
        }

        /// <summary>
        /// Reads the lock protection parameters: the 0x5D reply fills SystemCfgs[13], the group built above.
        /// </summary>
        public SendPack GetSystemLockData(byte adr)
        {
            // GenSendPack receives only the command byte 0x5D and the address, so the read request
            // carries no other parameters.
            return GenSendPack(0x5D, adr);
        }

        /// <summary>
        /// Writing the lock protection parameters: the code gives no command for it, so no frame is built.
        /// </summary>
        public SendPack SetSystemLockData(BMS bms)
        {
            // The NoFrame() result is returned as is, and the lock group's Write command enqueues
            // it like any other SendPack.
            return NoFrame();
        }

        /// <summary>
        /// Unlocking: the code gives no command for it, so no frame is built.
        /// </summary>
        public SendPack SetSystemUnlock(BMS bms)
        {
            // The lock group's Unlock command enqueues this NoFrame() result in the same way.
            return NoFrame();
        }
    }
}
