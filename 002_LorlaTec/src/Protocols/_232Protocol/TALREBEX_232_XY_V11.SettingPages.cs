/*
 * Supplies the parameter and system-setting pages for this RS-232 protocol variant. The parameter
 * page and the full read and write of parameters are handed to XY-specific helpers, and the
 * short-circuit delay write is encoded directly here. GenSystemSettingPack builds the calibration,
 * configuration and information groups the user edits. Their RelayCommands each resolve the
 * current BMS, the TaskManager and the CommunicationLink named by
 * ConfigManager.SelectedProtocolName at the moment they run. A background task then pauses
 * polling, enqueues one SendPack and resumes polling. Some commands index BMS.SystemCfgs at
 * positions that match the order in which groups and entries are added here.
 */
using System.Collections.ObjectModel;

using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Abstract;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_XY_V11 : RS232Protocal
    {
        /// <summary>
        /// 参数页：应答 0x71 的第 4~12 个值（BmsCfgs[0] 的 3~11 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base protocol builds the list first, and WithXYThresholds then receives that
            // list; whatever it returns is what the page shows.
            return WithXYThresholds(base.GenSettingPack());
        }

        /// <summary>
        /// 读、写全部参数按应答报的 14 步（ReadXYParamSetting、WriteXYParamSetting）；0xE4 写 0xE5 应答所填的 BmsCfgs[2] 的 5 项。
        /// </summary>
        public override void GetParamSetting() { ReadXYParamSetting(); }
        public override void SetParamSetting() { WriteXYParamSetting(); }
        /// <summary>
        /// The delay value is divided by 25 and cast to one byte, so it travels in steps of 25. For
        /// example, 250 is sent as 10, and 260 gives 10.4, which the cast truncates to 10. The byte
        /// goes out with command 0xE4 addressed to bms.Adr.
        /// </summary>
        public override SendPack SetShortCircuitDelayParameters(BMS bms) { return GenSendPack(0xE4, bms.Adr, (byte)(bms.BmsCfgs[2].Configs[5].DoubleValue / 25)); }

        /// <summary>
        /// Builds a new collection on every call with eight groups in this order: voltage (0),
        /// current (1), cell count (2), start-up charging current (3), intermittent charge (4),
        /// capacity (5), cycle count (6) and production info (7). The Reset and cycle-count
        /// commands below read SystemCfgs[1] and SystemCfgs[6], which match groups 1 and 6 of this
        /// order, so reordering groups or entries shifts what those indexes point at.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var settingPacks = new ObservableCollection<SystemSettingPack>();
            #region 电压标定
            // Voltage calibration group. Both entries are editable text boxes that offer only a
            // calibrate action, with no read or write.
            var spVC = new SystemSettingPack(BmsInstance);
            spVC.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            var spV_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            spV_0.IsTextBox = true;
            spV_0.CanCalibration = true;
            // Every command in this method follows the same sequence. It resolves the live
            // services when clicked, not when the page is built, and it does nothing while the BMS
            // is disconnected. It then runs off the UI thread. If StopPolling returns false it
            // returns at once, so nothing is sent and ContinuePolling is never called on that
            // path. Otherwise the frame is enqueued while polling is paused, and polling is
            // resumed afterwards.
            spV_0.Calibration = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        // The calibration frame is built from the BMS resolved at click time, not
                        // from the BmsInstance passed to the constructors above.
                        SendPack _sp = _protocolAlgo.CalibrationReferenceVoltage(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spVC.Configs.Add(spV_0);

            var spV_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            spV_1.IsTextBox = true;
            spV_1.CanCalibration = true;
            // Same sequence as the base-voltage entry, but the frame comes from
            // CalibrationTotalVoltage.
            spV_1.Calibration = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;
                        SendPack _sp = _protocolAlgo.CalibrationTotalVoltage(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spVC.Configs.Add(spV_1);

            settingPacks.Add(spVC);
            #endregion

            #region 电流标定
            // Current calibration group. The charge and discharge entries each have calibrate and
            // reset actions, while the zero-current entry sits between them and has calibrate
            // only.
            var spIC = new SystemSettingPack(BmsInstance);
            spIC.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            var spI_0 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            spI_0.CanCalibration = true;
            spI_0.IsTextBox = true;
            spI_0.Calibration = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.CalibrationChargingCurrent(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spI_0.CanReset = true;
            // Reset reuses the charging-current calibration frame after forcing the entered value
            // to 0. Calibrating with 0 is therefore the reset.
            spI_0.Reset = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        // SystemCfgs[1].Configs[0] corresponds to this charge-current entry: group
                        // 1 is the current group, and this entry is added to it first.
                        _bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack _sp = _protocolAlgo.CalibrationChargingCurrent(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spIC.Configs.Add(spI_0);

            var spI_ZERO = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            spI_ZERO.IsTextBox = true;
            spI_ZERO.CanCalibration = true;
            // The zero-current frame comes from CurrentZeroCalibration. No value is cleared here
            // first, unlike in the Reset commands.
            spI_ZERO.Calibration = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.CurrentZeroCalibration(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spIC.Configs.Add(spI_ZERO);

            var spI_1 = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            spI_1.CanCalibration = true;
            spI_1.IsTextBox = true;
            spI_1.Calibration = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;
                        SendPack _sp = _protocolAlgo.CalibrationDisChargingCurrent(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spI_1.CanReset = true;
            // Same reset approach as the charge entry: zero the entered value, then send the
            // discharge-current calibration frame.
            spI_1.Reset = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        // Index 2, not 1, because the zero-current entry was added at position 1
                        // of the current group, ahead of this discharge entry.
                        _bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack _sp = _protocolAlgo.CalibrationDisChargingCurrent(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spIC.Configs.Add(spI_1);

            settingPacks.Add(spIC);
            #endregion

            #region 电池串数
            var spBMS_NUM = new SystemSettingPack(BmsInstance);
            spBMS_NUM.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            // Cell-count group has a single write-only entry. The frame from SetNumberOfBattery
            // carries whatever value the BMS holds when the command runs.
            var spBattery_Num = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            spBattery_Num.IsTextBox = true;
            spBattery_Num.CanWrite = true;
            spBattery_Num.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.SetNumberOfBattery(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spBMS_NUM.Configs.Add(spBattery_Num);
            settingPacks.Add(spBMS_NUM);
            #endregion

            #region 启动充电电流设置
            var spStartChargingCurrent = new SystemSettingPack(BmsInstance);
            spStartChargingCurrent.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            var spStartCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // SetItemSource receives 1, 1 and 350 for this entry. The write command below performs
            // no range test of its own.
            spStartCurrent.SetItemSource(1, 1, 350);
            spStartCurrent.CanWrite = true;
            spStartCurrent.IsTextBox = true;
            spStartCurrent.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.SetCurrentLimitParameters(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spStartCurrent.CanRead = true;
            // Read passes only the selected pack to ReadCurrentLimitParameters, whereas Write
            // passes the whole BMS.
            spStartCurrent.Read = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.ReadCurrentLimitParameters(_bms.SelectPack);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spStartChargingCurrent.Configs.Add(spStartCurrent);
            // Built with the string key "0x99_0809" and GlobalMaster text instead of BmsInstance.
            // The Write command looks the entry up again by that same key, so the two strings must
            // stay identical.
            var spLimitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            spLimitGear.SetItemSource(5, 1, 100);
            spLimitGear.IsCheckBox = true;
            spLimitGear.CanWrite = true;
            spLimitGear.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;
                        SendPack _sp;
                        // The checkbox state read back through GlobalMaster picks the frame.
                        // Checked sends ACTIVATE_400A_HV and unchecked sends DEACTIVATE_400A_HV,
                        // both aimed at the selected pack. The frame comes from this class's own
                        // ControlCommand rather than the resolved CommunicationLink.
                        _sp = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.ACTIVATE_400A_HV : ControlCategory.DEACTIVATE_400A_HV, _bms.SelectPack);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spLimitGear.CanRead = true;
            // Read sends no frame and does not touch polling. While connected it only sets this
            // instance's DefaultStatus to true on a background task.
            spLimitGear.Read = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            spStartChargingCurrent.Configs.Add(spLimitGear);


            settingPacks.Add(spStartChargingCurrent);
            #endregion

            #region 间歇充电设置
            var spIC_State = new SystemSettingPack(BmsInstance);
            spIC_State.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            var spICL = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // Shown as a combo box with SetItemSource(75, 1, 96), so the user picks the value from
            // that item source rather than typing it.
            spICL.IsComboBox = true;
            spICL.SetItemSource(75, 1, 96);
            spICL.CanWrite = true;
            spICL.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        // SetCapacityReleasePercentage builds the frame from the BMS, which holds
                        // the chosen value.
                        SendPack _sp = _protocolAlgo.SetCapacityReleasePercentage(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spIC_State.Configs.Add(spICL);
            settingPacks.Add(spIC_State);
            #endregion

            #region 电池包电量信息
            var spSOC_AN = new SystemSettingPack(BmsInstance);
            spSOC_AN.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            // The three capacity entries (remaining, full and design) have no commands of their
            // own. Reading and writing happen for the whole group through the pack-level
            // HasRead/HasWrite commands below.
            var spRC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            spRC.IsTextBox = true;
            spSOC_AN.Configs.Add(spRC);

            var spFC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            spFC.IsTextBox = true;
            spSOC_AN.Configs.Add(spFC);

            var spDC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            spDC.IsTextBox = true;
            spSOC_AN.Configs.Add(spDC);

            spSOC_AN.HasRead = true;
            spSOC_AN.HasWrite = true;
            // One write sends all three capacity values in a single frame built by
            // SetPACKCapacityInfo from the BMS.
            spSOC_AN.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.SetPACKCapacityInfo(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            // The group read asks only the selected pack, through GetPACKCapacityInfo.
            spSOC_AN.Read = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.GetPACKCapacityInfo(_bms.SelectPack);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            settingPacks.Add(spSOC_AN);
            #endregion

            #region 循环次数设置
            var spCircle = new SystemSettingPack(BmsInstance);
            spCircle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            var spCircleTmes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The write command below also checks the value itself before sending.
            spCircleTmes.SetItemSource(0, 1, 65535);
            spCircleTmes.IsTextBox = true;
            spCircleTmes.CanWrite = true;
            spCircleTmes.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                // Only values from 0 through 65534 pass. 65535 or a negative value skips
                // everything, including the connection check, so no frame is sent and polling is
                // left untouched. SystemCfgs[6].Configs[0] matches this entry, the only one in
                // group 6.
                if (_bms.SystemCfgs[6].Configs[0].SetValue < 65535 && _bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                    if (_bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!_taskMaager.StopPolling())
                                return;
                            SendPack _sp = _protocolAlgo.SetNumberOfCharges(_bms);
                            _taskMaager.Transfer_Enqueue(_sp);
                            _taskMaager.ContinuePolling();
                        });
                    }
                }
            });
            spCircle.Configs.Add(spCircleTmes);
            settingPacks.Add(spCircle);
            #endregion

            #region 生产信息
            var spPPinfo = new SystemSettingPack(BmsInstance);
            spPPinfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            // Production-info entries are text entries flagged IsText as well as IsTextBox. Each
            // has a write action only, with no read.
            var spBMS = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            spBMS.IsText = true;
            spBMS.IsTextBox = true;
            spBMS.CanWrite = true;
            spBMS.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.SetBMSProductInformation(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spPPinfo.Configs.Add(spBMS);

            // Pack production info mirrors the BMS entry above, but its frame comes from
            // SetPACKProductInformation.
            var spPACK = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            spPACK.IsText = true;
            spPACK.IsTextBox = true;
            spPACK.CanWrite = true;
            spPACK.CanWrite = true;
            spPACK.Write = new RelayCommand(() =>
            {
                BMS _bms = BootStrapper.Resolve<BMS>();
                ConfigManager _config = BootStrapper.Resolve<ConfigManager>();
                TaskManager _taskMaager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink _protocolAlgo = BootStrapper.Resolve<CommunicationLink>(_config.SelectedProtocolName);
                if (_bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!_taskMaager.StopPolling())
                            return;

                        SendPack _sp = _protocolAlgo.SetPACKProductInformation(_bms);
                        _taskMaager.Transfer_Enqueue(_sp);
                        _taskMaager.ContinuePolling();
                    });
                }
            });
            spPPinfo.Configs.Add(spPACK);

            settingPacks.Add(spPPinfo);
            #endregion
            // The caller receives the eight groups in the order they were added. The command
            // indexes above depend on that order staying fixed.
            return settingPacks;
        }
    }
}
