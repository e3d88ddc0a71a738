/*
 * Builds the system-settings pages for this protocol as an ordered collection of titled setting
 * packs, each holding settings that the UI binds to. Device actions are attached as RelayCommands
 * that resolve the BMS, ConfigManager, TaskManager and the CommunicationLink for the selected
 * protocol from BootStrapper each time a command runs. Each device command runs only while the BMS
 * is connected. It does its work on a background task that stops polling, enqueues one frame built
 * by the link or by ControlCommand, and then resumes polling. Several commands read values back by
 * position through SystemCfgs[pack].Configs[entry], so the order in which packs and settings are
 * added is part of the contract. The module-test pack's Write stores its text values in a local
 * SQLite table instead of sending anything to the device.
 */
using Autofac;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V26 : RS232Protocal
    {
        #region 系统设置基础模板
        /// <summary>
        /// Packs are added in a fixed order: voltage, current, BMS count, start-up current,
        /// intermittent charge, capacity, cycle count, product info and module test. Later commands
        /// depend on that order because they index SystemCfgs by position, for example [1] for
        /// current, [6] for cycle count and [8] for module test. Inserting or reordering a pack or
        /// a setting would make those commands read or zero the wrong entry.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Result collection; each pack appended below becomes one page section, and its index
            // in this collection is the index the commands use.
            ObservableCollection<SystemSettingPack> packs = new ObservableCollection<SystemSettingPack>();
            #region 电压
            SystemSettingPack v = new SystemSettingPack(BmsInstance);
            v.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");
            SystemConfig cBV = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            cBV.IsTextBox = true;
            cBV.CanCalibration = true;
            // Calibration runs only on demand: services are resolved when the command fires, so
            // the link follows whatever protocol is selected at that moment rather than at page
            // build time.
            cBV.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var can = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(can.SelectedProtocolName);
                // When the BMS is not connected the command silently does nothing; no frame is
                // built and no message is shown.
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {

                        // Polling is paused before sending so the calibration frame is not
                        // interleaved with polling traffic; if pausing fails the task returns,
                        // nothing is enqueued and this command does not call ContinuePolling.
                        if (!taskManager.StopPolling())
                            return;

                        // The link builds the reference-voltage calibration frame from the BMS
                        // state resolved above, and the task manager queues it for transfer.
                        taskManager.Transfer_Enqueue(link.CalibrationReferenceVoltage(bms));

                        // Polling is resumed only after the frame has been queued, closing the
                        // Stop/Enqueue/Continue sequence shared by every device command in this
                        // method.
                        taskManager.ContinuePolling();
                    });
            });
            v.Configs.Add(cBV);
            SystemConfig cTV = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            cTV.IsTextBox = true;
            cTV.CanCalibration = true;
            // Same stop, enqueue and continue sequence as the reference-voltage entry, but the
            // link builds the total-voltage calibration frame.
            cTV.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.CalibrationTotalVoltage(bms));

                        taskManager.ContinuePolling();
                    });
            });
            v.Configs.Add(cTV);

            packs.Add(v);
            #endregion
            #region 电流
            SystemSettingPack i = new SystemSettingPack(BmsInstance);
            i.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");
            SystemConfig cCC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            cCC.CanCalibration = true;
            cCC.IsTextBox = true;
            // Charge-current calibration; this entry is Configs[0] of the current pack, which is
            // SystemCfgs[1], and the Reset command below relies on that position.
            cCC.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.CalibrationChargingCurrent(bms));

                        taskManager.ContinuePolling();
                    });
            });
            cCC.CanReset = true;
            // Reset sends the same charge-current calibration frame as Calibration, but only after
            // zeroing this entry's set value first.
            cCC.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // SystemCfgs[1].Configs[0] is the charge-current entry because the current
                        // pack is the second pack added and cCC is its first setting; the value
                        // must be set before the frame is built on the next line.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        taskManager.Transfer_Enqueue(link.CalibrationChargingCurrent(bms));
                        taskManager.ContinuePolling();
                    });
            });
            i.Configs.Add(cCC);
            // Zero-current calibration is Configs[1] of the current pack; it has no Reset, and its
            // position is what puts discharge current at Configs[2].
            SystemConfig cOCC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            cOCC.IsTextBox = true;
            cOCC.CanCalibration = true;
            cOCC.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.CurrentZeroCalibration(bms));

                        taskManager.ContinuePolling();
                    });
            });
            i.Configs.Add(cOCC);
            SystemConfig cDCC = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            cDCC.CanCalibration = true;
            cDCC.IsTextBox = true;
            // Discharge-current calibration is the third setting of the current pack and uses the
            // same stop, enqueue and continue sequence.
            cDCC.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.CalibrationDisChargingCurrent(bms));

                        taskManager.ContinuePolling();
                    });
            });
            cDCC.CanReset = true;
            // Discharge-current reset works like the charge-current reset: it zeroes the stored
            // set value, then sends the discharge calibration frame.
            cDCC.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // Index [1][2] selects cDCC only while cCC and cOCC stay ahead of it in
                        // the current pack.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        taskManager.Transfer_Enqueue(link.CalibrationDisChargingCurrent(bms));
                        taskManager.ContinuePolling();
                    });
            });
            i.Configs.Add(cDCC);
            packs.Add(i);
            #endregion
            #region BMS设置
            SystemSettingPack bs = new SystemSettingPack(BmsInstance);
            bs.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");
            SystemConfig cBatteryNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            cBatteryNum.IsTextBox = true;
            cBatteryNum.CanWrite = true;
            // Writes the battery count; the link builds the frame from the whole BMS object rather
            // than from the selected pack alone.
            cBatteryNum.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var num = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(num.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.SetNumberOfBattery(bms));

                        taskManager.ContinuePolling();
                    });
            });
            bs.Configs.Add(cBatteryNum);
            packs.Add(bs);
            #endregion
            #region 起流设置
            SystemSettingPack cp = new SystemSettingPack(BmsInstance);
            cp.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");
            SystemConfig startUpCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The three numbers passed here configure the entry's item source, in the same way as
            // the other SetItemSource calls in this method.
            startUpCurrent.SetItemSource(1, 1, 350);
            startUpCurrent.CanWrite = true;
            startUpCurrent.IsTextBox = true;
            // Write sends the current-limit parameters built from the BMS, while Read below asks
            // only the selected pack for them.
            startUpCurrent.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.SetCurrentLimitParameters(bms));

                        taskManager.ContinuePolling();
                    });
            });
            startUpCurrent.CanRead = true;
            // Read uses the same pause and resume sequence as the writes, so the request frame
            // does not collide with polling.
            startUpCurrent.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // The read request is built from bms.SelectPack, so it targets whichever
                        // pack is selected when the task runs.
                        taskManager.Transfer_Enqueue(link.ReadCurrentLimitParameters(bms.SelectPack));

                        taskManager.ContinuePolling();
                    });
            });
            cp.Configs.Add(startUpCurrent);
            // Unlike the other settings, this one is created with the key "0x99_0809" through
            // GlobalMaster; the Write command below looks it up again by that exact key, so the
            // two strings must stay identical.
            SystemConfig gearLimit = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            gearLimit.SetItemSource(5, 1, 100);
            gearLimit.IsCheckBox = true;
            gearLimit.CanWrite = true;
            gearLimit.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // The checkbox state chooses the command: when BValue is true the
                        // OpenLimitGear control frame is sent, and when it is false the
                        // CloseLimitGear frame is sent, addressed to the selected pack through
                        // this protocol's ControlCommand.
                        taskManager.Transfer_Enqueue(ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.OpenLimitGear : ControlCategory.CloseLimitGear, bms.SelectPack));

                        taskManager.ContinuePolling();
                    });
            });
            gearLimit.CanRead = true;
            // Read does not use the task manager or the link; when the BMS is connected it only
            // sets DefaultStatus to true on a background task.
            gearLimit.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
            });
            cp.Configs.Add(gearLimit);
            packs.Add(cp);
            #endregion
            #region 间充
            SystemSettingPack ic = new SystemSettingPack(BmsInstance);
            ic.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");
            SystemConfig il = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            // This entry is shown as a combo box whose choices come from the SetItemSource call on
            // the next line.
            il.IsComboBox = true;
            il.SetItemSource(75, 1, 96);
            il.CanWrite = true;
            il.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        // The capacity-release percentage frame is built from the BMS object, so
                        // the combo-box choice reaches the device only through the state the link
                        // reads there.
                        taskManager.Transfer_Enqueue(link.SetCapacityReleasePercentage(bms));

                        taskManager.ContinuePolling();
                    });
            });
            ic.Configs.Add(il);
            packs.Add(ic);
            #endregion
            #region 电量
            SystemSettingPack ep = new SystemSettingPack(BmsInstance);
            ep.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");
            SystemConfig Remaining = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            Remaining.IsTextBox = true;
            ep.Configs.Add(Remaining);
            SystemConfig Fully = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            Fully.IsTextBox = true;
            ep.Configs.Add(Fully);
            SystemConfig Design = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            Design.IsTextBox = true;
            ep.Configs.Add(Design);
            // Remaining, full and design capacity have no commands of their own; the pack-level
            // HasRead and HasWrite flags together with the Read and Write commands act on all
            // three at once.
            ep.HasRead = true;
            ep.HasWrite = true;
            // Pack-level Write sends one PACK capacity frame built from the BMS, not one frame per
            // setting.
            ep.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var soc = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(soc.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.SetPACKCapacityInfo(bms));

                        taskManager.ContinuePolling();
                    });
            });
            // Pack-level Read requests capacity info for the selected pack only.
            ep.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var tcs = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(tcs.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.GetPACKCapacityInfo(bms.SelectPack));

                        taskManager.ContinuePolling();
                    });
            });
            packs.Add(ep);
            #endregion
            #region 工步
            SystemSettingPack circle = new SystemSettingPack(BmsInstance);
            circle.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");
            SystemConfig cTimes = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The cycle-count item source is configured with 0, 1 and 65535; the Write command
            // below applies its own range check rather than relying on this call.
            cTimes.SetItemSource(0, 1, 65535);
            cTimes.IsTextBox = true;
            cTimes.CanWrite = true;
            cTimes.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                // SystemCfgs[6] is the cycle pack, the seventh added, and the check accepts 0
                // through 65534. For example, a value of 100 is sent, while 65535 or -1 leaves the
                // command doing nothing, with no message.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    var val = BootStrapper.Resolve<ConfigManager>();
                    var taskManager = BootStrapper.Resolve<TaskManager>();
                    var link = BootStrapper.Resolve<CommunicationLink>(val.SelectedProtocolName);
                    if (bms.IsConnect)
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;

                            // The frame is queued only after the range check and the connection
                            // check have both passed.
                            taskManager.Transfer_Enqueue(link.SetNumberOfCharges(bms));

                            taskManager.ContinuePolling();
                        });
                }
            });
            circle.Configs.Add(cTimes);
            packs.Add(circle);
            #endregion
            #region 生产信息
            SystemSettingPack sp = new SystemSettingPack(BmsInstance);
            sp.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");
            // IsText marks this product-info entry as a text value rather than a number; Write
            // sends the BMS product information built from the BMS object.
            SystemConfig cBDateTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            cBDateTime.IsText = true;
            cBDateTime.IsTextBox = true;
            cBDateTime.CanWrite = true;
            cBDateTime.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.SetBMSProductInformation(bms));

                        taskManager.ContinuePolling();
                    });
            });
            sp.Configs.Add(cBDateTime);
            // This is the PACK counterpart of the entry above; it sends the PACK product
            // information through the same pause and resume sequence.
            SystemConfig cPDateTime = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            cPDateTime.IsText = true;
            cPDateTime.IsTextBox = true;
            cPDateTime.CanWrite = true;
            cPDateTime.CanWrite = true;
            cPDateTime.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.SetPACKProductInformation(bms));

                        taskManager.ContinuePolling();
                    });
            });
            sp.Configs.Add(cPDateTime);
            packs.Add(sp);

            #endregion
            #region 模块测计
            // Module-test pack, SystemCfgs[8]. Its settings order (status, MAC, firmware, license,
            // rssi, ssid, password) fixes the indexes 1 to 6 that Write saves below.
            SystemSettingPack mt = new SystemSettingPack(BmsInstance);
            mt.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

            // Status is Configs[0] and is not included in the saved row; only entries 1 to 6 are
            // stored.
            SystemConfig mcs = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            mcs.IsText = true;
            mcs.IsTextBox = true;
            mt.Configs.Add(mcs);

            SystemConfig mac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            mac.IsText = true;
            mac.IsTextBox = true;
            mt.Configs.Add(mac);

            SystemConfig fv = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            fv.IsText = true;
            fv.IsTextBox = true;
            mt.Configs.Add(fv);

            // The last four settings use literal labels instead of resource keys, so they are not
            // localised.
            SystemConfig ls = new SystemConfig("license", 0, BmsInstance);
            ls.IsText = true;
            ls.IsTextBox = true;
            mt.Configs.Add(ls);

            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            mt.Configs.Add(rssi);

            SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance);
            ssid.IsText = true;
            ssid.IsTextBox = true;
            mt.Configs.Add(ssid);

            SystemConfig password = new SystemConfig("password", 0, BmsInstance);
            password.IsText = true;
            password.IsTextBox = true;
            mt.Configs.Add(password);

            // As with the capacity pack, reading and writing happen at pack level rather than per
            // setting.
            mt.HasRead = true;
            mt.HasWrite = true;
            // Read enqueues the special-parameter request for the selected pack using the usual
            // stop, enqueue and continue sequence.
            mt.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var cmd = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(cmd.SelectedProtocolName);
                if (bms.IsConnect)
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;

                        taskManager.Transfer_Enqueue(link.GetSpecialPara(bms.SelectPack));

                        taskManager.ContinuePolling();
                    });
            });
            // Write never contacts the device: it runs synchronously on the invoking thread, does
            // not check IsConnect and does not pause polling; it only appends a row to the local
            // SQLite table.
            mt.Write = new RelayCommand(() =>
            {
                StringBuilder table = new StringBuilder();
                table.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                table.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                table.AppendLine("`date_time` DATE NOT NULL,");
                table.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                table.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                table.AppendLine("`License` VARCHAR(80) NOT NULL,");
                table.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                table.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                table.AppendLine("`Password` VARCHAR(80) NOT NULL");
                table.AppendLine(");");
                // The CREATE TABLE IF NOT EXISTS statement runs before every insert, so the first
                // save creates the table and later saves leave it unchanged.
                SQLiteHelper.ExecuteNonQuery(table.ToString());

                // The quote helper turns null into an empty string, which keeps the NOT NULL
                // columns satisfied. It also doubles each single quote, so a value such as ab'c is
                // embedded as 'ab''c'.
                Func<string, string> quote = s => (s ?? string.Empty).Replace("'", "''");
                StringBuilder query = new StringBuilder();
                query.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is local time in yyyy-MM-dd HH:mm:ss form and fills the date_time
                // column.
                query.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // The values come from BmsInstance, not from the BMS resolved by the other
                // commands. Configs[1] to Configs[6] map in order to MacAddress, FirmwareVersion,
                // License, rssi, ssid and Password, matching the column list above.
                query.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                query.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                query.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                query.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                query.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                query.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                query.AppendLine(");");
                // A positive affected-row count shows the success notice; any other result shows
                // the Fault notice, both under the WriteParameter title.
                if (SQLiteHelper.ExecuteNonQuery(query.ToString()) > 0)
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
            });
            // The module-test pack is added last, which puts it at index 8 as Write's
            // SystemCfgs[8] lookups require.
            packs.Add(mt);
            #endregion
            // Only the collection is returned; the commands act later, when the user triggers
            // them, and resolve their services at that time.
            return packs;
        }
        #endregion

    }
}
