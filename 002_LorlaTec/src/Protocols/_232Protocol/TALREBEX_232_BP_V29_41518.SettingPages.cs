/*
 * Builds the settings pages this RS-232 protocol class offers: voltage and current calibration,
 * battery number, startup current, intermittent charge, capacity, cycle count and product
 * information, plus several hidden module pages. Each page is a SystemSettingPack holding
 * SystemConfig fields, and each field or page gets RelayCommands. Most handlers resolve the BMS,
 * ConfigManager, TaskManager and the CommunicationLink named by ConfigManager.SelectedProtocolName
 * at click time, and do nothing unless the BMS is connected. On a worker task they then pause
 * polling, enqueue one SendPack and resume polling. Several handlers read user input back from
 * fixed positions in BmsInstance.SystemCfgs, which match the order in which pages and fields are
 * added here. The hidden module pages assemble their frames locally with GenB35CMD and GenCommand,
 * and one page stores module details in a local SQLite table instead of sending anything.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TextBox = System.Windows.Controls.TextBox;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// Pace 帧格式V29_41518
    /// </summary>
    public partial class TALREBEX_232_BP_V29_41518 : RS232Protocal
    {
        /// <summary>
        /// Returns a new collection on each call, with pages appended in a fixed order: voltage at
        /// 0, current at 1, battery number at 2, startup current at 3, intermittent charge at 4,
        /// capacity at 5, cycles at 6, product info at 7, and module info, module serial number,
        /// Bluetooth name, SSID and network connect at 8 to 12. The numeric SystemCfgs indices used
        /// inside the handlers (1, 6, 8, 9, 10, 11, 12) equal these positions, so inserting or
        /// reordering a page changes which entry those handlers read.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> system = new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();
            //电压校准
            SystemSettingPack _voltage = new SystemSettingPack(BmsInstance);
            _voltage.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            // Base-voltage field: a text box with only a calibration button, with no read or write
            // command.
            SystemConfig FIELD1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            FIELD1.IsTextBox = true;
            FIELD1.CanCalibration = true;
            FIELD1.Calibration = new RelayCommand(() =>
            {
                // Services are resolved again inside the handler rather than captured when the
                // page is built, so each click uses the protocol selected at that moment. This
                // local BmsInstance hides the class member of the same name, which is only used to
                // construct the pages.
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    // The pause and enqueue run on a worker task so the click returns at once. A
                    // click while IsConnect is false is dropped without any notice.
                    Task.Factory.StartNew(() =>
                    {
                        // If StopPolling returns false the handler exits before building a frame
                        // and without calling ContinuePolling.
                        if (!taskManager.StopPolling(true))//开启显示标志位
                            return;
                        //将任务写入队列
                        var send = link.CalibrationReferenceVoltage(BmsInstance);
                        // ContinuePolling is called straight after enqueueing, with no delay. The
                        // hidden module handlers further down instead sleep three seconds before
                        // resuming.
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }

            });

            // Total-voltage field: the same calibrate-only pattern as the base voltage, but it
            // sends CalibrationTotalVoltage.
            SystemConfig FIELD2 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            FIELD2.IsTextBox = true;
            FIELD2.CanCalibration = true;

            FIELD2.Calibration = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))//开启显示标志位
                            return;
                        //将任务写入队列
                        var send = link.CalibrationTotalVoltage(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Order within Configs matters as well as page order: index lookups such as
            // SystemCfgs[1].Configs[2] count fields in the order they are added.
            _voltage.Configs.Add(FIELD1);
            _voltage.Configs.Add(FIELD2);
            system.Add(_voltage);
            //充电电流校准
            SystemSettingPack _CHOCSet = new SystemSettingPack(BmsInstance);
            _CHOCSet.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            // Charge-current field ends up at Configs[0] of page 1, zero current at Configs[1] and
            // discharge current at Configs[2].
            SystemConfig FIELD5 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            FIELD5.CanCalibration = true;
            FIELD5.IsTextBox = true;
            FIELD5.Calibration = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                        //将任务写入队列
                        var send = link.CalibrationChargingCurrent(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            // Only the charge and discharge fields get a reset button; the zero-current field has
            // calibration only.
            FIELD5.CanReset = true;
            // Reset reuses the charge-current calibration frame, but first forces the field's
            // SetValue to 0. A reset is therefore a calibration sent with zero instead of the
            // typed value.
            FIELD5.Reset = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                        // SystemCfgs[1].Configs[0] is the charge-current field, by the positions
                        // above (page 1, first field). The zero is written on the worker task
                        // after polling is paused and before the frame is built from BmsInstance.
                        BmsInstance.SystemCfgs[1].Configs[0].SetValue = 0;
                        //将任务写入队列
                        var send = link.CalibrationChargingCurrent(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Zero-current field: calibrate only, no reset, and its handler has no existing step
            // comments, though it follows the same pause, enqueue and resume order.
            SystemConfig FIELD6 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            FIELD6.IsTextBox = true;
            FIELD6.CanCalibration = true;
            FIELD6.Calibration = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Uses CurrentZeroCalibration rather than either direction-specific
                        // charging calibration.
                        var send = link.CurrentZeroCalibration(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // Discharge-current field, third in the current page, with both calibration and reset.
            SystemConfig FIELD7 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            FIELD7.CanCalibration = true;
            FIELD7.IsTextBox = true;
            FIELD7.Calibration = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                        //将任务写入队列
                        var send = link.CalibrationDisChargingCurrent(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            FIELD7.CanReset = true;
            FIELD7.Reset = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                        // SystemCfgs[1].Configs[2] is the discharge-current field (page 1, third
                        // field added). It is zeroed before CalibrationDisChargingCurrent is
                        // built, just as the charge reset does for Configs[0].
                        BmsInstance.SystemCfgs[1].Configs[2].SetValue = 0;
                        //将任务写入队列
                        var send = link.CalibrationDisChargingCurrent(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            _CHOCSet.Configs.Add(FIELD5);
            _CHOCSet.Configs.Add(FIELD6);
            _CHOCSet.Configs.Add(FIELD7);
            system.Add(_CHOCSet);

            //BMS编号设置
            SystemSettingPack _BMSNUMSet = new SystemSettingPack(BmsInstance);
            _BMSNUMSet.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            // Battery-number field: a text box with only a write button, which sends
            // SetNumberOfBattery.
            SystemConfig FIELD8 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            FIELD8.IsTextBox = true;
            FIELD8.CanWrite = true;
            FIELD8.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.SetNumberOfBattery(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            _BMSNUMSet.Configs.Add(FIELD8);
            system.Add(_BMSNUMSet);
            //启动电流设置
            SystemSettingPack StartupCurrent = new SystemSettingPack(BmsInstance);
            StartupCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            // Startup-current field has both write and read. Write passes the whole BmsInstance to
            // the link, while read passes only BmsInstance.SelectPack.
            SystemConfig StartupCurrentSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            StartupCurrentSet.SetItemSource(1, 1, 350);
            StartupCurrentSet.CanWrite = true;
            StartupCurrentSet.IsTextBox = true;
            StartupCurrentSet.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        var send = link.SetCurrentLimitParameters(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            StartupCurrentSet.CanRead = true;
            StartupCurrentSet.Read = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // The read request is built from the selected pack alone; no typed value
                        // is involved.
                        var send = link.ReadCurrentLimitParameters(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            // This field uses a different constructor: a string key plus text from GlobalMaster,
            // with no BmsInstance. The write handler looks the field up again through
            // GlobalMaster.GetSystemConfig with the same "0x99_0809" key, so both strings must
            // stay identical.
            SystemConfig _LimitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            _LimitGear.SetItemSource(5, 1, 100);
            // Shown as a check box, so its boolean BValue, not a numeric SetValue, drives the
            // write.
            _LimitGear.IsCheckBox = true;
            _LimitGear.CanWrite = true;
            _LimitGear.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                // Only BMS and TaskManager are resolved here, because the frame comes from this
                // class's own ControlCommand rather than from a CommunicationLink.
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? LorlaTec.Interface.ControlCategory.BlueToothOn : LorlaTec.Interface.ControlCategory.BlueToothOff, BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            _LimitGear.CanRead = true;
            // The read handler sends nothing to the device and never pauses polling. When
            // connected it only sets DefaultStatus to true on a worker task.
            _LimitGear.Read = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            // Page 3 holds two fields: the startup-current text box at Configs[0] and the check
            // box at Configs[1].
            StartupCurrent.Configs.Add(StartupCurrentSet);
            StartupCurrent.Configs.Add(_LimitGear);
            system.Add(StartupCurrent);
            //间充电设置
            SystemSettingPack _InterCharge = new SystemSettingPack(BmsInstance);
            _InterCharge.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            // Intermittent-charge limit is a combo box with a write button only; writing sends
            // SetCapacityReleasePercentage built from BmsInstance.
            SystemConfig _IntermitentChargeValue = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            _IntermitentChargeValue.IsComboBox = true;
            _IntermitentChargeValue.SetItemSource(75, 1, 96);
            _IntermitentChargeValue.CanWrite = true;
            _IntermitentChargeValue.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.SetCapacityReleasePercentage(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            _InterCharge.Configs.Add(_IntermitentChargeValue);
            system.Add(_InterCharge);
            //电量参数
            SystemSettingPack _PowerData = new SystemSettingPack(BmsInstance);
            _PowerData.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig _RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            _RemainingCapacity.IsTextBox = true;
            SystemConfig _FullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            _FullyCapacity.IsTextBox = true;
            SystemConfig _DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            _DesignCapacity.IsTextBox = true;
            _PowerData.Configs.Add(_RemainingCapacity);
            _PowerData.Configs.Add(_FullyCapacity);
            _PowerData.Configs.Add(_DesignCapacity);
            _PowerData.HasRead = true;
            _PowerData.HasWrite = true;
            _PowerData.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.SetPACKCapacityInfo(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            _PowerData.Read = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.GetPACKCapacityInfo(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            system.Add(_PowerData);
            //循环次数
            SystemSettingPack _CircleData = new SystemSettingPack(BmsInstance);
            _CircleData.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            // Cycle-count field at SystemCfgs[6].Configs[0], write only.
            SystemConfig _CircleTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            _CircleTimes.SetItemSource(0, 1, 65535);
            _CircleTimes.IsTextBox = true;
            _CircleTimes.CanWrite = true;
            _CircleTimes.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                // The range check runs before anything else, even the connection test. Values from
                // 0 to 65534 pass, while 65535 or a negative value makes the click do nothing,
                // with no notice. For example, 65534 is sent and 65535 is dropped.
                if (BmsInstance.SystemCfgs[6].Configs[0].SetValue < 65535 && BmsInstance.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    //获取当前选定项作为全局
                    var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    if (BmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true))
                                return;//开启显示标志位
                                       //将任务写入队列
                            var send = link.SetNumberOfCharges(BmsInstance);
                            taskManager.Transfer_Enqueue(send);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });

            _CircleData.Configs.Add(_CircleTimes);

            system.Add(_CircleData);
            //产品信息
            SystemSettingPack _PorductInfo = new SystemSettingPack(BmsInstance);
            _PorductInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // Product-info page: two text fields, each with its own write button and its own frame
            // (SetBMSProductInformation and SetPACKProductInformation). There is no read command.
            SystemConfig _BMSProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            _BMSProductInfo.IsText = true;
            _BMSProductInfo.IsTextBox = true;
            _BMSProductInfo.CanWrite = true;

            _BMSProductInfo.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.SetBMSProductInformation(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            _PorductInfo.Configs.Add(_BMSProductInfo);

            SystemConfig _PACEProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            _PACEProductInfo.IsText = true;
            _PACEProductInfo.IsTextBox = true;
            _PACEProductInfo.CanWrite = true;
            _PACEProductInfo.CanWrite = true;

            _PACEProductInfo.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.SetPACKProductInformation(BmsInstance);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            _PorductInfo.Configs.Add(_PACEProductInfo);
            system.Add(_PorductInfo);
            BootStrapper.Resolve<ConfigManager>();

            //模积信息 HS1200
            SystemSettingPack _MODProdHS1200 = new SystemSettingPack(BmsInstance);
            // Hidden page at index 8, with seven fields in this order: status, MAC address,
            // firmware version, license, rssi, ssid and password. Positions 1 to 6 feed the SQLite
            // insert in the write handler below.
            _MODProdHS1200.IsHide = true;
            _MODProdHS1200.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            SystemConfig _MODHS1200Status = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            _MODHS1200Status.IsText = true;
            _MODHS1200Status.IsTextBox = true;
            _MODProdHS1200.Configs.Add(_MODHS1200Status);
            SystemConfig _MODHS1200Address = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            _MODHS1200Address.IsText = true;
            _MODHS1200Address.IsTextBox = true;
            _MODProdHS1200.Configs.Add(_MODHS1200Address);
            SystemConfig _MODHS1200Firmware = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            _MODHS1200Firmware.IsText = true;
            _MODHS1200Firmware.IsTextBox = true;
            _MODProdHS1200.Configs.Add(_MODHS1200Firmware);
            // The last four captions are literal strings, not resource keys, so they are not
            // localised.
            SystemConfig _MODHS1200License = new SystemConfig("license", 0, BmsInstance);
            _MODHS1200License.IsText = true;
            _MODHS1200License.IsTextBox = true;
            _MODProdHS1200.Configs.Add(_MODHS1200License);
            SystemConfig _MODHS1200RssiIndicator = new SystemConfig("rssi", 0, BmsInstance);
            _MODHS1200RssiIndicator.IsText = true;
            _MODHS1200RssiIndicator.IsTextBox = true;
            _MODProdHS1200.Configs.Add(_MODHS1200RssiIndicator);
            SystemConfig _MODHS1200SSID = new SystemConfig("ssid", 0, BmsInstance);
            _MODHS1200SSID.IsText = true;
            _MODHS1200SSID.IsTextBox = true;
            _MODProdHS1200.Configs.Add(_MODHS1200SSID);
            SystemConfig _MODHS1200Password = new SystemConfig("password", 0, BmsInstance);
            _MODHS1200Password.IsText = true;
            _MODHS1200Password.IsTextBox = true;
            _MODProdHS1200.Configs.Add(_MODHS1200Password);
            _MODProdHS1200.HasRead = true;
            _MODProdHS1200.HasWrite = true;
            // Reading fills the page through a single GetSpecialPara request for the selected
            // pack.
            _MODProdHS1200.Read = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.GetSpecialPara(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // Unlike the other writes, this handler never contacts the device and has no IsConnect
            // check. It runs on the calling thread and saves the page's current text values as a
            // row in a local SQLite table.
            _MODProdHS1200.Write = new RelayCommand(() =>
            {

                // CREATE TABLE IF NOT EXISTS lets every click run this statement: the first click
                // creates the table and later clicks leave it unchanged. Every data column is NOT
                // NULL.
                string sql = $@"CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (
`Id` INTEGER PRIMARY KEY AUTOINCREMENT,
`date_time` DATE NOT NULL,
`MacAddress` VARCHAR(80) NOT NULL,
`FirmwareVersion` VARCHAR(80) NOT NULL,
`License` VARCHAR(80) NOT NULL,
`rssi` VARCHAR(80) NOT NULL,
`ssid` VARCHAR(80) NOT NULL,
`Password` VARCHAR(80) NOT NULL
);";
                SQLiteHelper.ExecuteNonQuery(sql);
                // Configs[1] to Configs[6] map in order to MacAddress, FirmwareVersion, License,
                // rssi, ssid and Password. The status field at Configs[0] is not stored, and
                // date_time is the local time formatted as yyyy-MM-dd HH:mm:ss. Each value goes
                // through EscapeSqlText, so a null field is stored as an empty string and still
                // satisfies NOT NULL.
                string InerSql = @"INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(" +
                $"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'," +
                "'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "'," +
                "'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "'," +
                "'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "'," +
                "'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "'," +
                "'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "'," +
                "'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "');";
                // ExecuteNonQuery is taken as a row count here: one inserted row gives a value
                // above zero and the success notice, and zero shows the Fault notice.
                if (SQLiteHelper.ExecuteNonQuery(InerSql) > 0)
                {
                    // Notice.Show is called directly because this handler is not on a worker task.
                    // The device handlers go through DispatcherHelper instead.
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }


            });
            system.Add(_MODProdHS1200);
            // 模组序列号
            SystemSettingPack _MODULESN = new SystemSettingPack(BmsInstance);
            _MODULESN.IsHide = true;
            _MODULESN.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            SystemConfig _MODULESNSet = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            _MODULESNSet.IsText = true;
            _MODULESNSet.IsTextBox = true;
            _MODULESN.Configs.Add(_MODULESNSet);
            _MODULESN.HasRead = true;
            _MODULESN.Read = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;//开启显示标志位
                                   //将任务写入队列
                        var send = link.GetCloudKey(BmsInstance.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            _MODULESN.HasWrite = true;
            _MODULESN.Write = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                //获取当前选定项作为全局
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Serial numbers longer than 13 characters are rejected: 13 characters are
                        // sent, 14 raise LengthErr. The check runs before StopPolling, so a
                        // rejected value never pauses polling. The notice is marshalled to the UI
                        // thread because this code runs on a worker task.
                        if (BmsInstance.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error); });
                            return;
                        }
                        if (!taskManager.StopPolling(true))
                            return;
                        var send = link.SetCloudKey(BmsInstance);
                        taskManager.Transfer_Enqueue(send);

                        taskManager.ContinuePolling(true);
                    });
                }
            });
            system.Add(_MODULESN);

            //小电池蓝牙 HS1200
            SystemSettingPack _ForBlueToothName = new SystemSettingPack(BmsInstance);
            _ForBlueToothName.IsHide = true;
            _ForBlueToothName.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            SystemConfig _BlueToothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            _BlueToothName.IsText = true;
            _BlueToothName.IsTextBox = true;
            _ForBlueToothName.Configs.Add(_BlueToothName);
            SystemConfig _BlueToothNameRssi = new SystemConfig("rssi", 0, BmsInstance);
            _BlueToothNameRssi.IsText = true;
            _BlueToothNameRssi.IsTextBox = true;
            _ForBlueToothName.Configs.Add(_BlueToothNameRssi);
            _ForBlueToothName.HasRead = true;
            _ForBlueToothName.Read = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null Bluetooth name is rejected before anything is queued.
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // Polling is paused only after the name passed the empty check, so an
                        // empty field never pauses polling.
                        if (!taskManager.StopPolling(true)) return;
                        var BlueTooth = new SendPack();
                        byte Cmd = 0x67;
                        var data_Str = BmsInstance.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is one length byte followed by the name's bytes. For "AB",
                        // t_1 is 3 bytes: 2, 0x41, 0x42.
                        var t_1 = new byte[data_Str.Length + 1];
                        // The (byte) cast keeps only the low 8 bits of the length, so a
                        // 300-character name would record 44.
                        t_1[0] = (byte)data_Str.Length;
                        // Encoding.ASCII yields exactly one byte per char, with '?' for characters
                        // outside ASCII. Temp.Length therefore equals data_Str.Length and the copy
                        // fills t_1 exactly from offset 1.
                        byte[] Temp = Encoding.ASCII.GetBytes(data_Str);
                        Array.Copy(Temp, 0, t_1, 1, Temp.Length);
                        // GenB35CMD wraps the payload together with the value 0x0F04. GenCommand
                        // then adds the BMS address and command byte 0x67, and the same 0x67 is
                        // stored on the SendPack as Cmd.
                        var t_2 = GenB35CMD(t_1, 0x0F04);
                        var t_3 = GenCommand(t_2, BmsInstance.Adr, Cmd);
                        BlueTooth.Command = t_3;
                        BlueTooth.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(BlueTooth);
                        // Polling stays paused for three seconds after the frame is queued. This
                        // blocks only the worker thread, not the UI.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            system.Add(_ForBlueToothName);

            //SSID信息 HS1200
            SystemSettingPack _ForSSID = new SystemSettingPack(BmsInstance);
            _ForSSID.IsHide = true;
            _ForSSID.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            SystemConfig _SSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            _SSID.IsText = true;
            _SSID.IsTextBox = true;
            _ForSSID.Configs.Add(_SSID);
            SystemConfig _SSIDRssi = new SystemConfig("rssi", 0, BmsInstance);
            _SSIDRssi.IsText = true;
            _SSIDRssi.IsTextBox = true;
            _ForSSID.Configs.Add(_SSIDRssi);
            _ForSSID.HasRead = true;
            _ForSSID.Read = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID shows a "please input" notice and stops before polling is
                        // paused.
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var BlueTooth = new SendPack();
                        byte Cmd = 0x67;
                        var data_Str = BmsInstance.SystemCfgs[11].Configs[0].SetStrValue;
                        var t_1 = new byte[data_Str.Length + 1];
                        // Same single length-prefixed field as the Bluetooth name; for "net", t_1
                        // is 4 bytes: 3 followed by the three ASCII bytes.
                        t_1[0] = (byte)data_Str.Length;
                        byte[] Temp = Encoding.ASCII.GetBytes(data_Str);
                        Array.Copy(Temp, 0, t_1, 1, Temp.Length);
                        var t_2 = GenB35CMD(t_1, 0x0F05);
                        var t_3 = GenCommand(t_2, BmsInstance.Adr, Cmd);
                        BlueTooth.Command = t_3;
                        BlueTooth.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(BlueTooth);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }

            });
            system.Add(_ForSSID);

            //联网 HS1200
            SystemSettingPack _ConnectNetwork = new SystemSettingPack(BmsInstance);
            _ConnectNetwork.IsHide = true;
            _ConnectNetwork.Title = "Connect Network";
            SystemConfig _NetworkSSIDSet = new SystemConfig("ssid", 0, BmsInstance);
            _NetworkSSIDSet.IsText = true;
            _NetworkSSIDSet.IsTextBox = true;
            _ConnectNetwork.Configs.Add(_NetworkSSIDSet);
            SystemConfig _NetworkPassword = new SystemConfig("password", 0, BmsInstance);
            _NetworkPassword.IsText = true;
            _NetworkPassword.IsTextBox = true;
            _ConnectNetwork.Configs.Add(_NetworkPassword);
            _ConnectNetwork.HasConnect = true;
            _ConnectNetwork.Connect = new RelayCommand(() =>
            {
                var BmsInstance = BootStrapper.Resolve<BMS>();
                var ConfigManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                if (BmsInstance.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The SSID is checked before the password. Whichever is empty first
                        // produces a notice naming it, and the handler stops before polling is
                        // paused.
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(BmsInstance.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling(true)) return;
                        var BlueTooth = new SendPack();
                        byte Cmd = 0x67;
                        var data_Str1 = BmsInstance.SystemCfgs[12].Configs[0].SetStrValue;
                        var data_Str2 = BmsInstance.SystemCfgs[12].Configs[1].SetStrValue;
                        // Two length-prefixed fields share one buffer, two length bytes plus both
                        // strings. With ssid "ab" and password "xyz" the buffer is 7 bytes: 2,
                        // 'a', 'b', 3, 'x', 'y', 'z'.
                        var t_1 = new byte[data_Str1.Length + data_Str2.Length + 2];
                        t_1[0] = (byte)data_Str1.Length;
                        byte[] Temp = Encoding.ASCII.GetBytes(data_Str1);
                        Array.Copy(Temp, 0, t_1, 1, Temp.Length);
                        // The password's length byte goes just after the SSID bytes (index 3 in
                        // the example), and its bytes start one position later (index 4).
                        t_1[data_Str1.Length + 1] = (byte)data_Str2.Length;
                        byte[] Temp2 = Encoding.ASCII.GetBytes(data_Str2);
                        Array.Copy(Temp2, 0, t_1, data_Str1.Length + 2, Temp2.Length);
                        // Same wrapping as the other hidden pages, with 0x0F03 and command byte
                        // 0x67, followed by the same three-second pause before polling resumes.
                        var t_2 = GenB35CMD(t_1, 0x0F03);
                        var t_3 = GenCommand(t_2, BmsInstance.Adr, Cmd);
                        BlueTooth.Command = t_3;
                        BlueTooth.Cmd = Cmd;
                        taskManager.Transfer_Enqueue(BlueTooth);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            system.Add(_ConnectNetwork);
            return system;
        }

        /// <summary>
        /// Makes a value usable inside a single-quoted SQL literal by doubling each single quote,
        /// and turns null into an empty string. For example, it's becomes it''s, and a null field
        /// is inserted as ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

    }
}
