/*
 * Builds the setting pages this RS-232 protocol shows on the settings screen. The pages cover
 * voltage and current calibration, pack count, start-up current, intermittent charge, capacity,
 * cycle count and product information, plus hidden module pages for network, Bluetooth and serial
 * details. Each page is a SystemSettingPack holding SystemConfig fields, and each button is a
 * RelayCommand. Most commands resolve the BMS, TaskManager and CommunicationLink on click and do
 * nothing if the BMS is disconnected; otherwise, on a pool thread, they stop polling, enqueue one
 * pack and resume polling. Several commands read entered values back by position in
 * bms.SystemCfgs, so the order in which pages and fields are added here matters.
 */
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
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V31 : RS232Protocal
    {
        /// <summary>
        /// 生成 系统设置集合
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            //系统设置集合
            var sysPack = new ObservableCollection<SystemSettingPack>();

            #region 校准

            //校准 包
            var calibrationPack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };

            #region add method 20210203

            #region 电压校准

            //基准电压 
            var referVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, this.BmsInstance) { IsTextBox = true, CanCalibration = true };
            referVoltage.Calibration = new RelayCommand(() =>
            {
                // Services are resolved on each click rather than captured when the page is built,
                // so the link follows whichever protocol ConfigManager.SelectedProtocolName names
                // at that moment. This resolve block repeats in almost every command below.
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);

                // IsConnect is checked on the UI thread before any work is queued; a disconnected
                // BMS makes the click a silent no-op with no notice.
                if (bms.IsConnect)
                {
                    // StopPolling and the enqueue run on a thread-pool task, off the UI thread. If
                    // StopPolling returns false the task returns before building or enqueuing
                    // anything, and ContinuePolling is not called.
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.CalibrationReferenceVoltage(bms);

                        // ContinuePolling(true) runs as soon as Transfer_Enqueue returns, without
                        // waiting for the device to answer. The device commands below use the same
                        // stop, build, enqueue, continue order.
                        taskManager.Transfer_Enqueue(pack);
                        //继续可能停止的轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);

            // Configs are appended in display order, so calibrationPack holds referVoltage at
            // index 0 and totalVoltage at index 1.
            calibrationPack.Configs.Add(referVoltage);

            //总压
            var totalVoltage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
            };
            totalVoltage.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true))
                            return;
                        // Same flow as the reference voltage, but the pack comes from
                        // CalibrationTotalVoltage.
                        var pack = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pack);
                        //继续可能停止的轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            calibrationPack.Configs.Add(totalVoltage);

            #endregion

            // calibrationPack is the first page, index 0 of the returned collection; the positions
            // of all later pages are counted from here.
            sysPack.Add(calibrationPack);

            //电流
            var curPack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };

            #region 充电电流

            // curPack holds three fields in this order: charging current at 0, zero point at 1,
            // discharge current at 2. The Reset commands below address fields by these positions.
            var chargingCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, this.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true
            };

            chargingCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        // Charging-current calibration; the Reset command below sends this same
                        // link call after zeroing the value.
                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        //继续可能停止的轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // Reset has no command of its own. It forces the stored set value to zero, then builds
            // the same calibration pack as the Calibration button.
            chargingCurrent.CanReset = true;
            chargingCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        // SystemCfgs[1].Configs[0] is chargingCurrent when SystemCfgs holds this
                        // method's pages in order: curPack is the second page added and
                        // chargingCurrent its first field. Moving either one changes which value
                        // is zeroed. The assignment happens after polling stops and before
                        // CalibrationChargingCurrent is called, so the value is zero by then.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        var pack = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        //继续可能停止的轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            curPack.Configs.Add(chargingCurrent);

            #endregion

            #region 零点

            var zeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, this.BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true
            };
            // Zero-point calibration has no Reset command and sends CurrentZeroCalibration.
            zeroCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pack);
                        //继续可能停止的轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            curPack.Configs.Add(zeroCurrent);

            #endregion

            #region 放电电流

            var dischargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, this.BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true
            };
            dischargeCurrent.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        // Discharge calibration; its Reset mirrors the charging one but zeroes the
                        // third field of curPack.
                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        //继续可能停止的轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            dischargeCurrent.CanReset = true;
            dischargeCurrent.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        // Configs[2] is dischargeCurrent, the third field of curPack. zeroCurrent
                        // sits at index 1 between it and chargingCurrent, so inserting a field
                        // earlier in curPack shifts this index.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        var pack = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pack);
                        //继续可能停止的轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            curPack.Configs.Add(dischargeCurrent);

            #endregion

            // curPack is page 1; the SystemCfgs indexes used later in this method count on this
            // position.
            sysPack.Add(curPack);

            #endregion

            #endregion

            #region 识别包配置

            //识别包数
            var batt_SettingPack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting") };
            // Pack-count page, index 2, with one writable text box. Its Write sends
            // SetNumberOfBattery built from the resolved BMS.
            var button_Num = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, this.BmsInstance) { IsTextBox = true, CanWrite = true };
            button_Num.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        // The pack is built from the resolved BMS; nothing in this closure reads
                        // button_Num directly.
                        var pack = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(pack);
                        //继续轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            batt_SettingPack.Configs.Add(button_Num);

            sysPack.Add(batt_SettingPack);

            #endregion

            #region 启动电流设置

            var limitPack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };
            // Start-up current page, index 3. The field has both Write, which sends
            // SetCurrentLimitParameters for the whole BMS, and Read, which requests the parameters
            // for bms.SelectPack only.
            var limit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, this.BmsInstance);
            limit.SetItemSource(1, 1, 350);
            limit.CanWrite = true;
            limit.IsTextBox = true;
            limit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.SetCurrentLimitParameters(bms);

                        taskManager.Transfer_Enqueue(pack);
                        //继续轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            limit.CanRead = true;
            limit.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        // Read passes bms.SelectPack rather than bms, so the request is addressed
                        // by the currently selected pack.
                        var pack = link.ReadCurrentLimitParameters(bms.SelectPack);

                        taskManager.Transfer_Enqueue(pack);
                        //继续轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            limitPack.Configs.Add(limit);


            /*******V3.1 add*******/
            var limitStage = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            // limitStage is created with the key "0x99_0809" and a GlobalMaster string, without
            // BmsInstance. The Write command looks the field up again by that same key, so the two
            // strings must match.
            limitStage.SetItemSource(5, 1, 100);
            limitStage.IsCheckBox = true;
            limitStage.CanWrite = true;
            limitStage.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;

                        // A checked box sends LimitPressureSection1 and an unchecked one
                        // LimitPressureSection20. Both go through this protocol's own
                        // ControlCommand with bms.SelectPack instead of through the
                        // CommunicationLink. The checkbox state is read from GlobalMaster at send
                        // time, not from limitStage.
                        var pack = this.ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue
                                                               ? ControlCategory.LimitPressureSection1 : ControlCategory.LimitPressureSection20,
                                                            bms.SelectPack);

                        taskManager.Transfer_Enqueue(pack);
                        //继续轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            limitStage.CanRead = true;

            // Read sends nothing to the device. It only sets this.DefaultStatus to true on a pool
            // thread, only when the BMS is connected, and never stops polling.
            limitStage.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        this.DefaultStatus = true;
                    });
                }
            }, false);


            // limitStage is the second field of limitPack, after limit.
            limitPack.Configs.Add(limitStage);



            sysPack.Add(limitPack);

            #endregion

            #region 间歇性充电

            var intermitent_Pack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            // Intermittent-charge page, index 4, with one combo box filled by SetItemSource(75, 1,
            // 96). Write sends SetCapacityReleasePercentage from the resolved BMS.
            var intermitent_SOC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, this.BmsInstance)
            {
                IsComboBox = true
            };
            intermitent_SOC.SetItemSource(75, 1, 96);
            intermitent_SOC.CanWrite = true;
            intermitent_SOC.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.SetCapacityReleasePercentage(bms);

                        taskManager.Transfer_Enqueue(pack);
                        //继续轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            intermitent_Pack.Configs.Add(intermitent_SOC);

            sysPack.Add(intermitent_Pack);

            #endregion

            #region 电量参数设置

            // Capacity page, index 5, with remaining, full and design capacity in that order. Read
            // and Write are set on the pack, not on each field, so one button covers all three
            // values.
            var energyPack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };
            var energy = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, this.BmsInstance) { IsTextBox = true };
            energyPack.Configs.Add(energy);
            var totalenergy = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, this.BmsInstance) { IsTextBox = true };
            energyPack.Configs.Add(totalenergy);
            var designenergy = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, this.BmsInstance) { IsTextBox = true };
            energyPack.Configs.Add(designenergy);

            energyPack.HasRead = true;
            energyPack.HasWrite = true;

            energyPack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        // Write passes the whole BMS to SetPACKCapacityInfo, while Read below
                        // passes only bms.SelectPack to GetPACKCapacityInfo.
                        var pack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);


            energyPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            sysPack.Add(energyPack);

            #endregion

            #region 套数设置

            // Cycle-count page, index 6, with one text box whose Write checks the range before
            // anything else.
            var cellPack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            var cell = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, this.BmsInstance);
            cell.SetItemSource(0, 1, 65535);
            cell.IsTextBox = true;
            cell.CanWrite = true;
            cell.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();

                // SystemCfgs[6].Configs[0] is the cell field itself. Only values from 0 to 65534
                // pass; 65535, negatives and larger values are dropped silently, with no notice
                // and no polling change. For example, 1200 goes on to SetNumberOfCharges while
                // 70000 sends nothing. This check runs on the UI thread, before the connection
                // check.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    {
                        var config = BootStrapper.Resolve<ConfigManager>();
                        var taskManager = BootStrapper.Resolve<TaskManager>();
                        var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                        if (bms.IsConnect)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                //停止轮询
                                if (!taskManager.StopPolling(true))
                                    return;
                                // Reached only after both the range check and the connection check
                                // pass.
                                var pack = link.SetNumberOfCharges(bms);
                                taskManager.Transfer_Enqueue(pack);
                                taskManager.ContinuePolling(true);
                            });
                        }
                    }
                }
            }, false);
            cellPack.Configs.Add(cell);
            sysPack.Add(cellPack);

            #endregion

            #region 二维码扩展

            //序列号
            var bmsSNPack = new SystemSettingPack(this.BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo") };
            // Product-information page, index 7, with two writable text fields: BMS information at
            // 0 and PACK information at 1.
            var bmsSN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, this.BmsInstance) { IsText = true, IsTextBox = true, CanWrite = true };
            bmsSN.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }

            }, false);
            bmsSNPack.Configs.Add(bmsSN);

            var paceSN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, this.BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true
            };
            paceSN.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;

                        // BMS and PACK information have separate link calls,
                        // SetBMSProductInformation and SetPACKProductInformation; neither field
                        // has a Read command.
                        var pack = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            bmsSNPack.Configs.Add(paceSN);
            sysPack.Add(bmsSNPack);

            #endregion


            //隐藏设置
            var configMng = BootStrapper.Resolve<ConfigManager>();

            // Hidden page, index 8, holding module status, MAC address, firmware version, license,
            // rssi, ssid and password at positions 0 to 6. Read sends GetSpecialPara for the
            // selected pack; Write stores the values in the local SQLite database, not on the
            // device.
            var specialPack = new SystemSettingPack(this.BmsInstance) { IsHide = true };
            specialPack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");
            var curReading = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            specialPack.Configs.Add(curReading);
            var macAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            specialPack.Configs.Add(macAddress);
            var firmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            specialPack.Configs.Add(firmwareVersion);
            var license = new SystemConfig("license", 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            specialPack.Configs.Add(license);
            var rssi = new SystemConfig("rssi", 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            specialPack.Configs.Add(rssi);
            var ssid = new SystemConfig("ssid", 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            specialPack.Configs.Add(ssid);
            var password_wifi = new SystemConfig("password", 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            specialPack.Configs.Add(password_wifi);
            specialPack.HasRead = true;
            specialPack.HasWrite = true;
            specialPack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.GetSpecialPara(bms.SelectPack);

                        taskManager.Transfer_Enqueue(pack);

                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            // Write runs on the UI thread with no connection check and no polling change. It first
            // creates ModelTestInfoTable if missing, so the first save on a new database finds the
            // table, then inserts one row.
            specialPack.Write = new RelayCommand(() =>
            {
                var sb = new StringBuilder();
                // CREATE TABLE IF NOT EXISTS has no effect once the table exists, so running it on
                // every save keeps existing rows.
                sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.AppendLine("`date_time` DATE NOT NULL,");
                sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");//设备MAC地址
                sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");//设备固件版本
                sb.AppendLine("`License` VARCHAR(80) NOT NULL,");//设备连接的平台号
                sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");//设备wifi 信号
                sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");//设备wiif名
                sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sb.AppendLine(");");
                SQLiteHelper.ExecuteNonQuery(sb.ToString());

                var sb2 = new StringBuilder();
                sb2.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time formatted as yyyy-MM-dd HH:mm:ss and stored as
                // quoted text in the DATE column.
                sb2.AppendLine("'" + $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}" + "',");
                // Configs 1 to 6 of page 8 fill MacAddress through Password in column order;
                // Configs[0], the module status, is not saved. Each value passes through EscapeSql
                // before being wrapped in single quotes.
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                sb2.AppendLine("'" + EscapeSql(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                sb2.AppendLine(");");

                // A positive count from ExecuteNonQuery counts as success, and zero shows the
                // Fault notice. Notice.Show is called directly here because this command runs on
                // the UI thread, unlike the task-based commands that post through
                // DispatcherHelper.
                if (SQLiteHelper.ExecuteNonQuery(sb2.ToString()) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);
                }
            }, false);
            sysPack.Add(specialPack);

            // Hidden page, index 9, for the module serial. Read sends GetCloudKey for the selected
            // pack and Write sends SetCloudKey.
            var B35SN_Pack = new SystemSettingPack(this.BmsInstance) { IsHide = true };
            B35SN_Pack.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");
            var B35SN = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, this.BmsInstance) { IsText = true, IsTextBox = true };

            B35SN_Pack.Configs.Add(B35SN);

            B35SN_Pack.HasRead = true;
            B35SN_Pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询

                        if (!taskManager.StopPolling(true))
                            return;
                        var pack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling(true);


                    });
                }
            }, false);
            B35SN_Pack.HasWrite = true;
            B35SN_Pack.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Values longer than 13 characters are rejected before polling is touched.
                        // A 14-character serial shows LengthErr and sends nothing, while 13 or
                        // fewer proceed. The notice is posted through DispatcherHelper because
                        // this code runs on a pool thread.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            //停止轮询
                            if (!taskManager.StopPolling(true))
                                return;
                            // SetCloudKey builds its pack from the resolved BMS, the same instance
                            // whose value passed the length check above.
                            var pack = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(pack);
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            }, false);


            sysPack.Add(B35SN_Pack);


            // Hidden page, index 10, with the Bluetooth name at position 0 and an rssi text field
            // at 1.
            var B35BlueName_Pack = new SystemSettingPack(this.BmsInstance) { IsHide = true };
            B35BlueName_Pack.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");
            var B35BlueName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, this.BmsInstance) { IsText = true, IsTextBox = true };


            var B35BlueName_rssi = new SystemConfig("rssi", 0, this.BmsInstance) { IsText = true, IsTextBox = true };

            B35BlueName_Pack.Configs.Add(B35BlueName);
            B35BlueName_Pack.Configs.Add(B35BlueName_rssi);

            B35BlueName_Pack.HasRead = true;
            B35BlueName_Pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // This Read sends the name the user typed, so an empty or null name shows
                        // a prompt and sends nothing. Polling is left running in that case.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName")}", ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;//停止轮询
                            // This request is built here instead of by the link. A length byte
                            // followed by the ASCII bytes of the name is wrapped by GenB35CMD with
                            // 0xF04, then framed by GenCommand with command byte 0x67 and bms.Adr.
                            var send = new SendPack();
                            byte cmd = 0x67;
                            var item = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            var payload = new byte[item.Length + 1];
                            // For the name AB the payload is [2, 0x41, 0x42]: the length at index
                            // 0 and the text from index 1. The length is cast to byte, so the
                            // prefix matches the text only for names up to 255 characters.
                            payload[0] = (byte)item.Length;
                            var tmp = ASCIIEncoding.ASCII.GetBytes(item);
                            Array.Copy(tmp, 0, payload, 1, tmp.Length);

                            var CMDpayload = GenB35CMD(payload, 0xF04);
                            var pack = GenCommand(CMDpayload, bms.Adr, cmd);
                            send.Command = pack;
                            send.Cmd = cmd;
                            taskManager.Transfer_Enqueue(send);
                            // Polling stays stopped for three seconds after the request is
                            // enqueued, which the link-built commands above do not do. The pool
                            // thread sleeps, not the UI.
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);//开启轮询
                        }
                    });
                }
            }, false);

            sysPack.Add(B35BlueName_Pack);



            // Hidden page, index 11, built like the Bluetooth page, with the SSID at position 0
            // and an rssi field at 1.
            var B35SSID_Pack = new SystemSettingPack(this.BmsInstance) { IsHide = true };
            B35SSID_Pack.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");
            var B35SSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, this.BmsInstance) { IsText = true, IsTextBox = true };

            var B35SSID_rssi = new SystemConfig("rssi", 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            B35SSID_Pack.Configs.Add(B35SSID);
            B35SSID_Pack.Configs.Add(B35SSID_rssi);

            B35SSID_Pack.HasRead = true;
            B35SSID_Pack.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID")}", ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;//停止轮询
                            var send = new SendPack();
                            byte cmd = 0x67;
                            var item = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            var payload = new byte[item.Length + 1];
                            payload[0] = (byte)item.Length;
                            var tmp = ASCIIEncoding.ASCII.GetBytes(item);
                            Array.Copy(tmp, 0, payload, 1, tmp.Length);

                            // Same framing as the Bluetooth-name request, with 0xF05 passed to
                            // GenB35CMD instead of 0xF04 and the same three-second pause
                            // afterwards.
                            var CMDpayload = GenB35CMD(payload, 0xF05);
                            var pack = GenCommand(CMDpayload, bms.Adr, cmd);
                            send.Command = pack;
                            send.Cmd = cmd;
                            taskManager.Transfer_Enqueue(send);
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);//开启轮询
                        }
                    });
                }
            }, false);

            sysPack.Add(B35SSID_Pack);

            // Hidden page, index 12, whose Connect button sends ssid and password together; its
            // title is a fixed English string, not a resource.
            var ConnectNetwork_Pack = new SystemSettingPack(this.BmsInstance) { IsHide = true };
            ConnectNetwork_Pack.Title = "Connect Network";
            var ConnectNetwork_ssid = new SystemConfig("ssid", 0, this.BmsInstance) { IsText = true, IsTextBox = true };
            var ConnectNetwork_password = new SystemConfig("password", 0, this.BmsInstance) { IsText = true, IsTextBox = true };

            ConnectNetwork_Pack.Configs.Add(ConnectNetwork_ssid);
            ConnectNetwork_Pack.Configs.Add(ConnectNetwork_password);
            ConnectNetwork_Pack.HasConnect = true;
            ConnectNetwork_Pack.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // ssid is checked first, then password. The first empty one shows its
                        // prompt and ends the task, so a blank ssid is reported before a blank
                        // password.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid"}", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password"}", "Connect Network", 3, MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            if (!taskManager.StopPolling(true)) return;//停止轮询
                            var send = new SendPack();
                            byte cmd = 0x67;


                            var ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            var password_wifi = bms.SystemCfgs[12].Configs[1].SetStrValue;

                            // Two length-prefixed strings are placed back to back. With ssid ab
                            // and password xyz the array is 2+3+2 = 7 bytes: [2, a, b, 3, x, y,
                            // z]. The password length goes at ssid.Length + 1, here 3, and its
                            // text starts at ssid.Length + 2, here 4.
                            var cmd_paload = new byte[ssid.Length + password_wifi.Length + 2];//先写入一个数组

                            cmd_paload[0] = (byte)ssid.Length;
                            var ssid_Payload = ASCIIEncoding.ASCII.GetBytes(ssid);
                            Array.Copy(ssid_Payload, 0, cmd_paload, 1, ssid_Payload.Length);

                            cmd_paload[ssid.Length + 1] = (byte)password_wifi.Length;
                            var password_wifi_payload = ASCIIEncoding.ASCII.GetBytes(password_wifi);
                            Array.Copy(password_wifi_payload, 0, cmd_paload, ssid.Length + 2, password_wifi_payload.Length);



                            // Wrapped with 0xF03 and framed with command byte 0x67, like the other
                            // two module requests; polling then stays off for three seconds.
                            var CMDpayload = GenB35CMD(cmd_paload, 0xF03);
                            var pack = GenCommand(CMDpayload, bms.Adr, cmd);
                            send.Command = pack;
                            send.Cmd = cmd;
                            taskManager.Transfer_Enqueue(send);
                            Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);//开启轮询
                        }
                    });
                }
            }, false);

            sysPack.Add(ConnectNetwork_Pack);

            // Balancing page, index 13, visible unlike the module pages before it, with one Off/On
            // check box that can be written and read.
            var EquilibriumStatus_Pack = new SystemSettingPack(this.BmsInstance)
            { IsHide = false };
            EquilibriumStatus_Pack.Title = ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus");
            var EquilibriumStatus_Switch_wifi = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0, this.BmsInstance)
            { CanWrite = true, IsCheckBox = true, CheckBoxLowContent = "Off", CheckBoxHightContent = "On", };

            EquilibriumStatus_Pack.Configs.Add(EquilibriumStatus_Switch_wifi);
            EquilibriumStatus_Switch_wifi.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var send = new SendPack();
                        // The single payload byte is 0x01 when the box is checked and 0 otherwise;
                        // it is sent with command byte 0x6A addressed to bms.Adr.
                        var value = new byte[]
                        {
                            (byte)(bms.SystemCfgs[13].Configs[0].BValue ? 0x01 : 0)
                        };
                        byte cmd = 0x6A;

                        send.Command = GenCommand(value, bms.Adr, cmd);
                        send.Cmd = cmd;
                        //发送
                        var pack = send;

                        // Built locally with GenCommand like the module requests, but without
                        // GenB35CMD and without the three-second pause.
                        taskManager.Transfer_Enqueue(pack);
                        //继续轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);
            EquilibriumStatus_Switch_wifi.CanRead = true;
            EquilibriumStatus_Switch_wifi.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var config = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        //停止轮询
                        if (!taskManager.StopPolling(true))
                            return;
                        var send = new SendPack();
                        byte cmd = 0x6B;
                        // Read sends command 0x6B with an empty payload addressed by
                        // bms.SelectPack, while Write above uses bms.Adr.
                        var Command = GenCommand(new byte[] { }, bms.SelectPack, cmd);
                        send.Command = Command;
                        send.Cmd = cmd;
                        //发送
                        var pack = send;

                        taskManager.Transfer_Enqueue(pack);
                        //继续轮询
                        taskManager.ContinuePolling(true);
                    });
                }
            }, false);

            sysPack.Add(EquilibriumStatus_Pack);


            // The returned collection holds fourteen pages, indexes 0 to 13; the SystemCfgs
            // indexes used by the commands above match these positions.
            return sysPack;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: it's becomes
        /// it''s. A null value returns null, which the string concatenation in Write turns into an
        /// empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
