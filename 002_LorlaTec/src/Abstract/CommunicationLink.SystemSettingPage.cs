/*
 * Builds the default system setting pages of a protocol link and wires each row's buttons to
 * request frames. GenSystemSettingPack makes rows with Config and groups them into titled pages
 * with Pack, which prefixes each row's name with the page key. It returns the pages in a fixed
 * order that other code reads by position. Every button goes through LinkCommand: at click time it
 * resolves the BMS, the TaskManager and the selected protocol's link, and while connected, on a
 * background task, it pauses polling, queues the frame and resumes polling.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LorlaTec.Abstract
{
    /// <summary>
    /// 系统设定页（SystemCfgs），各协议的 .SettingPages.cs 都按同一顺序建：0 电压标定、1 电流、2 电池数、3 启动电流与限流档位、
    /// 4 间歇充电、5 容量、6 循环次数、7 生产信息。上面的请求帧按这些位置取值。
    /// </summary>
    public abstract partial class CommunicationLink
    {
        /// <summary>
        /// 按钮命令：点击时按所选协议名取链路；已连接时在后台停轮询、入队、恢复轮询，停不下来则不发送。
        /// </summary>
        private static RelayCommand LinkCommand(Func<CommunicationLink, BMS, SendPack> build, Action<BMS> before = null)
        {
            // Everything is resolved when the button is clicked, not when the page is built, so a
            // command follows a later change of the selected protocol. The frame comes from the
            // selected link, which need not be the instance that built the page.
            return new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(BootStrapper.Resolve<ConfigManager>().SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // When polling cannot be paused, before does not run, nothing is queued
                        // and polling is not resumed. before runs ahead of build, so a value it
                        // sets is already in the frame.
                        if (taskManager.StopPolling(true))
                        {
                            before?.Invoke(bms);
                            taskManager.Transfer_Enqueue(build(link, bms));
                            taskManager.ContinuePolling(true);
                        }
                    });
                }
            });
        }

        private SystemConfig Config(string key, Func<CommunicationLink, BMS, SendPack> calibration = null,
            Func<CommunicationLink, BMS, SendPack> write = null, Func<CommunicationLink, BMS, SendPack> read = null)
        {
            // Rows start as text boxes with no buttons. Each non-null builder turns on its flag
            // and gets its own command, so a row made from a key alone, like the capacity rows,
            // has no row-level buttons.
            SystemConfig config = new SystemConfig(key, ResourceManager.Current.GetStringResourceByKey(key)) { IsTextBox = true };
            if (calibration != null)
            {
                config.CanCalibration = true;
                config.Calibration = LinkCommand(calibration);
            }
            if (write != null)
            {
                config.CanWrite = true;
                config.Write = LinkCommand(write);
            }
            if (read != null)
            {
                config.CanRead = true;
                config.Read = LinkCommand(read);
            }
            return config;
        }

        /// <summary>
        /// 一页：各行的名称为页键加行键（如 SysConfig_ElectricitySysConfig_DesignCapacity），GlobalMaster.GetSystemConfig 按此找到。
        /// </summary>
        private SystemSettingPack Pack(string key, params SystemConfig[] configs)
        {
            SystemSettingPack pack = new SystemSettingPack(BmsInstance) { Title = ResourceManager.Current.GetStringResourceByKey(key) };
            foreach (var config in configs)
            {
                // Only configs passed in here get the page key as a prefix; rows added to Configs
                // afterwards keep their bare name.
                config.Name = key + config.Name;
                pack.Configs.Add(config);
            }
            return pack;
        }

        /// <summary>
        /// 默认的系统设定页；协议类可在 base 的结果上再加页。
        /// </summary>
        public virtual ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packs = new ObservableCollection<SystemSettingPack>();
            //0. 电压标定
            packs.Add(Pack("SysConfig_Voltage",
                Config("SysConfig_BaseVoltage", calibration: (l, b) => l.CalibrationReferenceVoltage(b)),
                Config("SysConfig_TotalVoltage", calibration: (l, b) => l.CalibrationTotalVoltage(b))));

            //1. 电流：充电、零点、放电；复位即以 0 标定
            var charge = Config("SysConfig_ChargeCurrent", calibration: (l, b) => l.CalibrationChargingCurrent(b));
            charge.CanReset = true;
            // Reset sends the same charge calibration, but its before step first sets
            // SystemCfgs[1].Configs[0] to 0. That index is this row because the current page is
            // pages[1] and charge is its first row, so reordering pages or rows changes which
            // value Reset clears.
            charge.Reset = LinkCommand((l, b) => l.CalibrationChargingCurrent(b), b => b.SystemCfgs[1].Configs[0].SetValue = 0);
            var disCharge = Config("SysConfig_DisChargeCurrent", calibration: (l, b) => l.CalibrationDisChargingCurrent(b));
            disCharge.CanReset = true;
            // Configs[2] is the discharge row, third after charge and zero.
            disCharge.Reset = LinkCommand((l, b) => l.CalibrationDisChargingCurrent(b), b => b.SystemCfgs[1].Configs[2].SetValue = 0);
            packs.Add(Pack("SysConfig_Current", charge,
                Config("SysConfig_ZeroCurrent", calibration: (l, b) => l.CurrentZeroCalibration(b)), disCharge));

            //2. 电池数
            packs.Add(Pack("SysConfig_BMS_NUM_Setting",
                Config("SysConfig_Battery_NUM_Setting", write: (l, b) => l.SetNumberOfBattery(b))));

            //3. 启动电流；限流档位勾选发 0x99 的 0x08/0x09，读取只置 DefaultStatus，由下一条告警应答带回
            var startUp = Config("SysConfig_StartUpCurrent", write: (l, b) => l.SetCurrentLimitParameters(b),
                read: (l, b) => l.ReadCurrentLimitParameters(b.SelectPack));
            startUp.SetItemSource(1, 1, 350);
            // It is added to the page after Pack, so its name stays 0x99_0809 and GetSystemConfig
            // finds it by that bare key.
            var limitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0d)
            {
                IsCheckBox = true,
                CanWrite = true,
                CanRead = true
            };
            // The entry is looked up by name when Write is clicked: checked selects the high limit
            // gears and unchecked the low ones.
            limitGear.Write = LinkCommand((l, b) => l.ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue
                ? ControlCategory.SelectHighLimitGears : ControlCategory.SelectLowLimitGears, b.SelectPack));
            // Read sends no request. It only raises DefaultStatus on this link, and only while
            // connected.
            limitGear.Read = new RelayCommand(() =>
            {
                if (BmsInstance.IsConnect)
                {
                    DefaultStatus = true;
                }
            });
            var startUpPack = Pack("SysConfig_StartUpCurrentSetting", startUp);
            startUpPack.Configs.Add(limitGear);
            packs.Add(startUpPack);

            //4. 间歇充电
            var release = Config("SysConfig_IntermitentChargeLimit", write: (l, b) => l.SetCapacityReleasePercentage(b));
            // It switches from text box to combo box after Config, because Config always starts
            // rows as text boxes.
            release.IsTextBox = false;
            release.IsComboBox = true;
            release.SetItemSource(75, 1, 96);
            packs.Add(Pack("SysConfig_IntermitentChargeSetting", release));

            //5. 容量：整组读写
            var capacity = Pack("SysConfig_Electricity", Config("SysConfig_RemainingCapacity"),
                Config("SysConfig_FullyCapacity"), Config("SysConfig_DesignCapacity"));
            // Capacity is read and written as a whole page. The three rows carry no commands, and
            // the page's own Write and Read each send one frame for all of them.
            capacity.HasRead = capacity.HasWrite = true;
            capacity.Write = LinkCommand((l, b) => l.SetPACKCapacityInfo(b));
            capacity.Read = LinkCommand((l, b) => l.GetPACKCapacityInfo(b.SelectPack));
            packs.Add(capacity);

            //6. 循环次数
            var circle = Config("SysConfig_CircleTimes", write: (l, b) => l.SetNumberOfCharges(b));
            circle.SetItemSource(0, 1, 65535);
            packs.Add(Pack("SysConfig_Circle", circle));

            //7. 生产信息
            var bmsInfo = Config("SysConfig_BMS_ProductInfo", write: (l, b) => l.SetBMSProductInformation(b));
            var packInfo = Config("SysConfig_PACE_ProductInfo", write: (l, b) => l.SetPACKProductInformation(b));
            bmsInfo.IsText = packInfo.IsText = true;
            packs.Add(Pack("SysConfig_ProductInfo", bmsInfo, packInfo));
            return packs;
        }
    }
}
