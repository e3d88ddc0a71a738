/*
 * Implements protocol 55 for the BMS on the 232 serial link, on top of
 * HS001_PC_232_BP_UN_DATA_V39. It adds settings sections, request frames and monitoring entries,
 * and decodes each reply frame onto the shared BMS instance. Section buttons call the C_0x6C to
 * C_0x72 builders and queue their frames with GlobalMaster; AnalyseData later picks the reply by
 * its command byte and writes the values back under the same SystemConfig keys, so each key
 * string, field order and scale must stay the same in builder, section and parser. Heartbeat runs
 * the polling cycle: it rotates the selected pack, starts the TaskManager reads and queues the
 * 0x72 request that fills the entries RefreshInterfaceControls installs. Collection changes go
 * through DispatcherHelper to the UI thread, and status flags are raised and dropped on background
 * tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 主控版232通信协议-协议编号-55
    /// </summary>
    public class OT027_LS_UART_HS001_V10 : HS001_PC_232_BP_UN_DATA_V39
    {
        /// <summary>
        /// Prefix shared by the nine keys of the charge-terminal down-current section.
        /// GenSystemSettingPack builds those configs with it and the properties near the end of the
        /// class look them up with it, so both places must build identical strings; like the key
        /// fields below, its value is its own name.
        /// </summary>
        public string ChargeTerminalVoltageDownCurrent = "ChargeTerminalVoltageDownCurrent";

        /// <summary>
        /// Passes the BMS to the base class, stamps the protocol serial, version and custom number,
        /// then adds this object to the BMS's protocol list. The Contains check skips the add when
        /// the list already holds it.
        /// </summary>
        public OT027_LS_UART_HS001_V10(BMS bms) : base(bms)
        {
            ProtocolSerial = 55;
            ProtocolVersion = 16;
            CustomSerial = 0;

            // Without this check the list could receive this object a second time.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }


        /// <summary>
        /// Returns the base class's sections with four more appended in this order:
        /// voltage-difference fault detection, current magnification, charge-terminal down-current
        /// gears and the compensation password. The device-backed sections queue a request through
        /// GlobalMaster.CheckConnect2TransferEnqueue; the reply later reaches AnalyseData, which
        /// stores its values under the keys built here. The three locals are reused for every
        /// section, so each section must assign settingSection afresh before adding configs to it.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            string packTitle;  //包标题        
            SystemSettingPack settingSection;    //包
            SystemConfig systemConfig;   //配置
            #region 压差故障检测
            // Starts from the inherited list, so the base protocol's sections keep their places
            // ahead of the ones added below.
            var sysSyncPack = base.GenSystemSettingPack();

            packTitle = GlobalMaster.GetStringResourceByKey(VoltageDiff);
            // Each section is a new SystemSettingPack; adding configs to the previous one would
            // merge sections.
            settingSection = new SystemSettingPack() { Title = packTitle };

            // The key repeats VoltageDiff before fault and Detection. Replies 0x6C and 0x6D
            // rebuild it with nameof, which yields the same text because each key field holds its
            // own name; the final 0 is the starting value.
            systemConfig = new SystemConfig($"{VoltageDiff}{VoltageDiff}{fault}{Detection}", GlobalMaster.GetStringResourceByKey(VoltageDiff, fault, Detection), 0);
            // Shown as a checkbox whose two captions come from the Enabled and DisEnabled language
            // keys; its state is read back through BValue.
            systemConfig.IsCheckBox = true;
            systemConfig.CheckBoxHightContent = GlobalMaster.GetStringResourceByKey(Enabled);
            systemConfig.CheckBoxLowContent = GlobalMaster.GetStringResourceByKey(DisEnabled);
            systemConfig.CanWrite = true;
            systemConfig.CanRead = true;
            // The write looks the checkbox up again by key at click time rather than using this
            // local, and sends one byte: 1 when checked, 0 when not. The 0x6C reply then shows the
            // outcome.
            systemConfig.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0x6CH(new byte[] { (byte)(GlobalMaster.GetSystemConfig($"{VoltageDiff}{VoltageDiff}{fault}{Detection}").BValue ? 1 : 0) }));
            });
            // The read sends 0x6D; its argument is ignored and the frame has an empty payload. The
            // reply sets the checkbox from its first data byte, true only when that byte is 0x01.
            systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                GlobalMaster.CheckConnect2TransferEnqueue(C_0x6DH(null));
            });

            // This config has its own read and write buttons, so the section itself gets no
            // HasRead or HasWrite.
            settingSection.Configs.Add(systemConfig);
            // Of the four sections added here, only this one sets NeedPWD.
            settingSection.NeedPWD = true;
            sysSyncPack.Add(settingSection);
            #endregion

            #region 电流倍率
            // Current magnification: two text boxes read and written together as one frame, so the
            // commands sit on the section rather than on each config.
            packTitle = GlobalMaster.GetStringResourceByKey(Zoom, Coefficient);
            settingSection = new SystemSettingPack() { Title = packTitle };

            // The (0-1.5) text is only part of the label; nothing in this method keeps the typed
            // value inside that range.
            systemConfig = new SystemConfig($"{Zoom}{Coefficient}{ChargeCurrent}{Magnification}", $"{GlobalMaster.GetStringResourceByKey(ChargeCurrent, Magnification)}(0-1.5)", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{Zoom}{Coefficient}{DisChargeCurrent}{Magnification}", $"{GlobalMaster.GetStringResourceByKey(DisChargeCurrent, Magnification)}(0-1.5)", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);

            // HasRead and HasWrite show the section-level buttons bound to the Read and Write
            // commands assigned next.
            settingSection.HasRead = true;
            settingSection.HasWrite = true;
            settingSection.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // The argument is ignored and an empty-payload 0x6F request is sent; the reply
                // fills both boxes.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0x6FH(null));
            });
            settingSection.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Payload is the charge value times 100 followed by the discharge value times 100,
                // each turned into bytes by Int2ByteArray. For 1.2 and 0.8 the values sent are 120
                // and 80; the 0x6F reply reverses this with a factor of 0.01.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0x6EH(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig($"{Zoom}{Coefficient}{ChargeCurrent}{Magnification}").SetValue * 100).Concat(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig($"{Zoom}{Coefficient}{DisChargeCurrent}{Magnification}").SetValue * 100)).ToArray()));
            });

            sysSyncPack.Add(settingSection);
            #endregion

            #region 充电终止电压-降流-电压选择
            // Down-current section: four gears, each a magnification plus a lower and an upper
            // bound of the maximum cell voltage in mV, then one full-calibration cell voltage. The
            // nine configs are added in the order that C_0x70H checks and writes them and that the
            // 0x71 reply fills them.
            packTitle = GlobalMaster.GetStringResourceByKey(Charge, Terminal, Voltage, DownCurrent);
            settingSection = new SystemSettingPack() { Title = packTitle };

            // Magnifications are edited as decimals; the write multiplies them by 100 and rounds
            // to one byte, so 0.5 is sent as 50.
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{FirstGear}{Magnification}", GlobalMaster.GetStringResourceByKey(FirstGear, Magnification), 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            // Lower and upper bounds of one gear sit next to each other; C_0x70H requires every
            // bound to be no larger than the next value in this sequence.
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{FirstGear}{Maximum}{SingleBatteryVoltages}{LowerBound}", $"{GlobalMaster.GetStringResourceByKey(FirstGear, Maximum, SingleBatteryVoltages, LowerBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{FirstGear}{Maximum}{SingleBatteryVoltages}{UpperBound}", $"{GlobalMaster.GetStringResourceByKey(FirstGear, Maximum, SingleBatteryVoltages, UpperBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{SecondGear}{Magnification}", GlobalMaster.GetStringResourceByKey(SecondGear, Magnification), 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{SecondGear}{Maximum}{SingleBatteryVoltages}{LowerBound}", $"{GlobalMaster.GetStringResourceByKey(SecondGear, Maximum, SingleBatteryVoltages, LowerBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{SecondGear}{Maximum}{SingleBatteryVoltages}{UpperBound}", $"{GlobalMaster.GetStringResourceByKey(SecondGear, Maximum, SingleBatteryVoltages, UpperBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{ThirdGear}{Magnification}", GlobalMaster.GetStringResourceByKey(ThirdGear, Magnification), 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{ThirdGear}{Maximum}{SingleBatteryVoltages}{LowerBound}", $"{GlobalMaster.GetStringResourceByKey(ThirdGear, Maximum, SingleBatteryVoltages, LowerBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{ThirdGear}{Maximum}{SingleBatteryVoltages}{UpperBound}", $"{GlobalMaster.GetStringResourceByKey(ThirdGear, Maximum, SingleBatteryVoltages, UpperBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{FourthGear}{Magnification}", GlobalMaster.GetStringResourceByKey(FourthGear, Magnification), 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{FourthGear}{Maximum}{SingleBatteryVoltages}{LowerBound}", $"{GlobalMaster.GetStringResourceByKey(FourthGear, Maximum, SingleBatteryVoltages, LowerBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{FourthGear}{Maximum}{SingleBatteryVoltages}{UpperBound}", $"{GlobalMaster.GetStringResourceByKey(FourthGear, Maximum, SingleBatteryVoltages, UpperBound)}mV", 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);
            // The fifth gear has a single value and no magnification, so it is the ninth and last
            // field, read back from the last two bytes of the 0x71 reply.
            systemConfig = new SystemConfig($"{ChargeTerminalVoltageDownCurrent}{FifthGear}{Fully}{Calibration}{SingleBatteryVoltages}", GlobalMaster.GetStringResourceByKey(FifthGear, Fully, Calibration, SingleBatteryVoltages), 0) { IsTextBox = true };
            settingSection.Configs.Add(systemConfig);

            // Section-level buttons again, because the nine values travel in a single frame.
            settingSection.HasRead = true;
            settingSection.HasWrite = true;
            settingSection.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Read sends 0x71 with an empty payload.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0x71H(null));
            });
            settingSection.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Write passes null because C_0x70H ignores its argument and reads the nine values
                // itself through the properties near the end of the class; when they are out of
                // order it shows a warning and returns an empty SendPack.
                GlobalMaster.CheckConnect2TransferEnqueue(C_0x70H(null));
            });

            // Added after the current-magnification section, so the display order follows the
            // order of these Add calls.
            sysSyncPack.Add(settingSection);
            #endregion

            #region 补偿密码
            // Compensation password: both configs act locally and send no frame to the device.
            packTitle = GlobalMaster.GetStringResourceByKey(nameof(CompensationPassword));
            settingSection = new SystemSettingPack() { Title = packTitle };

            // These keys use a '|' separator, unlike the other sections; CheckPassWorld and
            // SetNewPassWorld look them up with the same strings.
            systemConfig = new SystemConfig($"{nameof(CompensationPassword)}|{nameof(Password)}", GlobalMaster.GetStringResourceByKey(nameof(Password)), 0);
            // IsText together with IsTextBox makes this a free-text entry, read later through
            // SetStrValue rather than SetValue.
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanRead = true;
            // The Read button is relabelled with the Yes text and runs CheckPassWorld, so it
            // submits the typed password instead of reading the device.
            systemConfig.ReadTitle = GlobalMaster.GetStringResourceByKey(nameof(Yes));
            systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(CheckPassWorld);
            settingSection.Configs.Add(systemConfig);

            // Same pattern for a new password: its Yes button runs SetNewPassWorld, which checks
            // the length before storing it.
            systemConfig = new SystemConfig($"{nameof(CompensationPassword)}|{nameof(SetPwd)}", GlobalMaster.GetStringResourceByKey(nameof(SetPwd)), 0);
            systemConfig.IsText = true;
            systemConfig.IsTextBox = true;
            systemConfig.CanRead = true;
            systemConfig.ReadTitle = GlobalMaster.GetStringResourceByKey(nameof(Yes));
            systemConfig.Read = new GalaSoft.MvvmLight.Command.RelayCommand(SetNewPassWorld);
            settingSection.Configs.Add(systemConfig);

            // No HasRead or HasWrite here, so only the per-config Yes buttons act.
            sysSyncPack.Add(settingSection);
            #endregion

            // Callers receive the base sections followed by these four.
            return sysSyncPack;
        }
        /// <summary>
        /// 监控数据集合
        /// </summary>
        public ObservableCollection<MonitoringData> MonitoringData
        {
            // Builds a new collection on every get, so each access returns four fresh entries with
            // ReadValue 0. The 0x72 reply updates the collection installed by
            // RefreshInterfaceControls, not any collection obtained from a later get.
            get
            {
                var monitoringData = new ObservableCollection<MonitoringData>();
                #region 读BMS输出充电电压
                // The 0x72 parser finds entries by Name, matching these four keys; renaming a key
                // here without changing it there leaves that entry without a match.
                monitoringData.Add(new MonitoringData(RequestCHGVoltage)
                {
                    ReadValue = 0,
                    Title = GlobalMaster.GetStringResourceByKey(RequestCHGVoltage),
                    Unit = "V",
                });
                #endregion

                #region 读BMS输出充电电流
                // Currents are shown with unit A, voltages with V; the 0x72 reply scales each raw
                // value by 0.1 before storing it.
                monitoringData.Add(new MonitoringData(RequestCHGCurrent)
                {
                    ReadValue = 0,
                    Title = GlobalMaster.GetStringResourceByKey(RequestCHGCurrent),
                    Unit = "A",
                });
                #endregion

                #region 读BMS输出放电电压
                monitoringData.Add(new MonitoringData(RequestDSGVoltage)
                {
                    ReadValue = 0,
                    Title = GlobalMaster.GetStringResourceByKey(RequestDSGVoltage),
                    Unit = "V",
                });
                #endregion

                #region 读BMS输出放电电流
                monitoringData.Add(new MonitoringData(RequestDSGCurrent)
                {
                    ReadValue = 0,
                    Title = GlobalMaster.GetStringResourceByKey(RequestDSGCurrent),
                    Unit = "A",
                });
                #endregion
                // Order of entries is charge voltage, charge current, discharge voltage, discharge
                // current, the same order as the fields of the 0x72 reply.
                return monitoringData;
            }
        }
        /// <summary>
        /// Installs a fresh set of the four request entries on the BMS.
        /// </summary>
        public override void RefreshInterfaceControls()
        {
            // The 0x72 reply writes into whatever collection is assigned here, so this must run
            // before those replies are parsed.
            BmsInstance.CurrentMonitoringDataArray = MonitoringData;
        }
        /// <summary>
        /// 解析回复数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte picks the parser. Most cases share one shape: check for a payload,
            // call GlobalMaster.RestoreStatus, decode big-endian fields with a running index, then
            // raise ShowSuccess for 1 s or ShowErr for 2 s on a background task so the sleep does
            // not hold this thread. A nonzero num leads to the error flag in most cases.
            var cmd = _rpack.cmd;
            switch (cmd)
            {
                #region 读取地址
                // Address reply. A reply whose num is 9 does not call RestoreStatus; it clears the
                // counters of the selected pack and shows a notice instead.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            // Both communication and TimeOutTimes are indexed by the connection
                            // view model's 0-based SelectPack, not by BmsInstance.SelectPack.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // The notice is raised on the UI thread, with a 3 s timeout and the
                            // warning icon.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning));
                        }
                        else
                        {
                            // Any other num counts as a good reply: status is restored and
                            // ShowSuccess is raised for one second.
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                // The flag stays up for 1 s on a pool thread; this pattern repeats
                                // throughout the method.
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #endregion

                #region 协议版本信息
                // Protocol version text.
                case 0x00:
                    {
                        // Only payloads of at least 20 bytes are taken; all of them are decoded as
                        // ASCII and NULs and spaces removed, so 'AB12' padded with zero bytes is
                        // stored as 'AB12'. Shorter payloads leave the old text and do not restore
                        // status.
                        if ((_rpack.Bytes != null) && (_rpack.Bytes.Length >= 20))
                        {
                            GlobalMaster.RestoreStatus();
                            /*协议软件版本V1.0,0x00*/
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "")?.Replace(" ", "");
                        }
                        break;
                    }
                #endregion

                #region 读BMS总只数
                // Pack count reply.
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The first payload byte is the pack count handed to InitPACKS; status
                            // is restored after the packs are set up.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                        break;
                    }
                #endregion

                #region 读模拟量信息
                // Analog reply for one pack.
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog, from the base class, parses the frame with the address
                            // and InfoLen. Only packs[0] is used, and its values are stored in the
                            // slot SelectPack - 1, since BmsInstance.SelectPack counts from 1.
                            PACKAnalog analog = PACKAnalog(_rpack.Bytes,_rpack.adr,_rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                // The cell sum is the sanity check against the reported pack total
                                // below.
                                double sumCellVoltage = 0;
                                // CurrentAdr is updated before the sanity check, so it changes
                                // even for a frame that is then discarded.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var item in analog.packs[0].SingleBatteryVoltages)
                                {
                                    sumCellVoltage += item;
                                }
                                //AN-407在关闭PACK总开关后，会上报单体总压为0
                                if (sumCellVoltage < analog.packs[0].PackAllVoltage * 0.8 || sumCellVoltage > analog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex counts discarded frames; the return leaves
                                    // AnalyseData at once with the displayed data and status as
                                    // they were.
                                    BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                                    return;
                                }
                                // Total voltage and the independent voltage are divided by 1000
                                // and the currents by 100, so a raw total of 53000 shows 53.0 and
                                // a raw current of -1250 shows -12.5.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycles and the four capacity values are copied
                                // unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;//pack剩余容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;//pack满充容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;//BMS总满充容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;//BMS总剩余容量
                                // Cell rows and the max and min figures are rebuilt only when the
                                // frame reports cells; BatteryNum 0 leaves the previous rows
                                // untouched.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // Rows change on the UI thread. When AnalyseData runs off that
                                    // thread DispatcherHelper queues the work, so the max and min
                                    // fields set just after this call may change before the rows
                                    // do.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // Alarm and balance flags are saved by position before
                                            // the clear, so a fresh analog frame does not wipe
                                            // what the last 0x44 set. They are reused only when
                                            // the new cell count is not larger than the old one:
                                            // 16 after 16 keeps every flag, while 20 after 16
                                            // starts all rows at alarm 0 and not balanced.
                                            var oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            var oldBalanceds = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                oldAlarms.Add(item.Alarm);
                                                oldBalanceds.Add(item.IsBalanced);
                                            }
                                            // Clearing and refilling, instead of updating in
                                            // place, lets the row count follow BatteryNum.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                // Cell numbers are 1-based; the trailing false is
                                                // passed to every row.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(analog.packs[0].BatteryNum > oldAlarms.Count ? 0 : oldAlarms[i]), (analog.packs[0].BatteryNum > oldBalanceds.Count ? false : oldBalanceds[i]), false));
                                            }
                                        }
                                        else
                                        {
                                            // No rows yet: cells are created with only their
                                            // number and voltage, so alarms and balance start at
                                            // their defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Max and min come from the parsed array, not from the UI
                                    // rows. Array.IndexOf returns the first match, so for voltages
                                    // 3300, 3310, 3290 the max is 3310 at cell 2, the min 3290 at
                                    // cell 3 and the difference 20; ties report the
                                    // lowest-numbered cell.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperatures use the same rebuild-on-UI-thread pattern, keeping
                                // each old alarm whose index existed before.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Old alarms are kept per index, so a longer list keeps
                                        // the flags of the first sensors and starts the new ones
                                        // at 0.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                oldAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                // All sensors but the last two are numbered probes;
                                                // the second-to-last is labelled MOS and the last
                                                // ENV. With TemperatureNum 6, indexes 0 to 3 become
                                                // TemperatureHeader1 to 4, index 4 MOS and index 5
                                                // ENV. Each value is (raw - 2730) × 0.1 rounded to
                                                // one decimal, so 2980 gives 25.0.
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),(PACKData.AlarmEnum)(i >= oldAlarms.Count() ? 0 : oldAlarms[i])));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1), (PACKData.AlarmEnum)(i >= oldAlarms.Count() ? 0 : oldAlarms[i])));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1), (PACKData.AlarmEnum)(i >= oldAlarms.Count() ? 0 : oldAlarms[i])));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill: same labels and conversion, with no
                                            // alarm argument.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // Points the current view at the selected pack's entry after its
                                // fields are set; UI-thread list changes queued above may still be
                                // pending.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus runs only on this accepted path; both discard
                                // paths skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAnalog gave null or no first pack; the frame is
                                // dropped and counted in errIndex without restoring status.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                            }
                        }
                        break;
                    }
                #endregion

                #region 读告警信息
                // Alarm reply for one pack.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The parse and every update sit inside try, so any exception is
                            // logged when logging is on and counted in errIndex like a failed
                            // parse, leaving later fields of this frame unapplied.
                            try
                            {
                                // PACKAlarms parses the payload with the same address and InfoLen
                                // as the analog reply; only packs[0] is used.
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarms != null && alarms.packs[0] != null)
                                {
                                    // The total-voltage alarm goes straight to VAlarm.
                                    BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                    var balanceStatus1 = alarms.packs[0].EqualisationStates1;
                                    var balanceStatus2 = alarms.packs[0].EqualisationStates2;
                                    // The two equalisation bytes are unpacked by
                                    // BalancedStatus2Array into one flag per cell index.
                                    bool[] balanceArry = BalancedStatus2Array(new byte[] { balanceStatus1, balanceStatus2 });

                                    //只数
                                    if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceArry[i];
                                        }
                                    }
                                    //温度只数
                                    if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    //典型开关状态
                                    BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0x80) == 0x80);
                                    // Each state is one bit: ProtectStates2 bit 0x80 for fully
                                    // charged, ProtectStates3 bits 0x01 and 0x02 for Bluetooth and
                                    // WiFi, InstructionsStates bits 0x02, 0x04, 0x80, 0x20 and
                                    // 0x01 for charge MOS, discharge MOS, heater, AC-in and limit.
                                    // InstructionsStates 0x06 sets both MOS states and clears the
                                    // rest.
                                    BmsInstance.PackStates.BTStatus = (((alarms.packs[0].ProtectStates3) & 0x01) == 0x01);
                                    BmsInstance.PackStates.WIFIStatus = (((alarms.packs[0].ProtectStates3) & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateChargeMOSState(((alarms.packs[0].InstructionsStates & 0x02) == 0x02));
                                    BmsInstance.PackStates.UpdateDisChargeMOSState(((alarms.packs[0].InstructionsStates & 0x04) == 0x04));
                                    BmsInstance.PackStates.UpdateHeaterEnable(((alarms.packs[0].InstructionsStates & 0x80) == 0x80));
                                    BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 0x20) == 0x20);
                                    BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 0x01) == 0x01);
                                    // ControlStates bit 0x40 sets the system lock; bits 0x20 and
                                    // 0x10 are inverted, so a set bit turns the LED alarm or the
                                    // limit enable off, while bit 0x01 sets the beep alarm
                                    // directly. ControlStates 0x21 gives LED alarm off, limit on
                                    // and beep on.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                    // Charge and discharge flags are not in this frame; they
                                    // follow the sign of the current stored by the last 0x42, and
                                    // a current of exactly 0 clears both.
                                    BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
                                    BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0);
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable(((alarms.packs[0].ControlStates & 0x01) == 0x01));

                                    // Fault, protection and warning texts are built by base-class
                                    // helpers from the status bytes and stored per pack, then
                                    // mirrored into the Current properties for the selected pack.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // One-shot: while DefaultStatus is set, the config keyed
                                    // 0x99_0809 is seeded from ControlStates bit 0x08 inverted, so
                                    // a set bit gives false; the flag is then cleared, and later
                                    // 0x44 replies leave that config unchanged.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    // Status is restored only after every field of the frame has
                                    // been applied.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // Reached when PACKAlarms gave null or no first pack; the
                                    // frame is counted in errIndex without restoring status.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex = BootStrapper.Resolve<TaskManager>().errIndex + 1;
                            }
                        }
                        break;
                    }
                #endregion

                #region 读软件版本
                // Software version: the first 20 payload bytes as ASCII with NULs and spaces
                // removed; bytes after the twentieth are ignored.
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var ver = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", ""));
                            BmsInstance.SoftWareVersion = ver;
                        }
                        break;
                    }
                #endregion

                #region 读硬件版本
                // Hardware version reply.
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The payload ends with a 10-byte hardware version and everything
                            // before it is the software version. For a 30-byte payload, bytes 0 to
                            // 19 become PACESoftWareVersion and bytes 20 to 29 HardwareVersion.
                            GlobalMaster.RestoreStatus();
                            //软件版本+硬件版本
                            int numVer = _rpack.Bytes.Length - 10;
                            var paceSoftVer = (Encoding.ASCII.GetString(_rpack.Bytes, 0, numVer)?.Replace("\0", "").Replace(" ", ""));
                            BmsInstance.PACESoftWareVersion = paceSoftVer;
                            var hardVer = (Encoding.ASCII.GetString(_rpack.Bytes, numVer, 10)?.Replace("\0", "").Replace(" ", ""));
                            BmsInstance.HardwareVersion = hardVer;
                        }
                        break;
                    }
                #endregion

                #region 获取BMS厂家硬件信息
                // BMS and pack identity text.
                case 0xC2:
                    {
                        //前20位为BMS厂家硬件信息，其后为PACK信息
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The character count comes from InfoLen, not from the byte array. For
                            // example, InfoLen 84 gives (84-4)/2 = 40: 20 BMS characters and 20
                            // pack characters.
                            int len = (_rpack.InfoLen - 4) / 2;
                            const int length = 20;
                            var bSN = new byte[length];
                            bool bHasPackInfo = false;
                            int PackInfoLen = (len - 20);
                            var bPackInfo = new byte[Math.Max(PackInfoLen, 0)];
                            string sSN = string.Empty;
                            string sPackSN = string.Empty;
                            // The first two payload bytes are skipped before decoding, so
                            // character i is byte i + 2 of the payload.
                            byte[] res = _rpack.Bytes.Skip(2).ToArray();
                            // Characters 0 to 19 build the BMS string and any from 20 up to len
                            // build the pack string. With InfoLen 44, len is 20, no pack character
                            // is read, bHasPackInfo stays false and PACKInfo keeps its old value.
                            for (int i = 0; i < len; i++)
                            {

                                if (i <= 19) //前20位
                                {
                                    string a = Encoding.ASCII.GetString(res).Substring(i, 1);
                                    sSN += a;
                                }
                                else //PACK信息
                                {
                                    bHasPackInfo = true;
                                    if (i - length < PackInfoLen)
                                    {
                                        string b = Encoding.ASCII.GetString(res).Substring(i, 1);
                                        sPackSN += b;
                                    }
                                }
                            }
                            // NUL padding and spaces are stripped after the loop, so 'BMS01'
                            // padded with zero bytes is stored as 'BMS01'.
                            sSN = sSN.Replace("\0", "").Replace(" ", "");
                            // PACKInfo changes only when at least one pack character was read;
                            // BMSInfo is always replaced.
                            if (bHasPackInfo)
                            {
                                sPackSN = sPackSN.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = sPackSN;
                            }
                            BmsInstance.BMSInfo = sSN;
                        }
                        break;
                    }
                #endregion

                #region 单次板载记录读取
                // One board record per reply; reading goes on until an empty payload, a null
                // payload or a parse failure clears IsReadBoardRecords.
                case 0xA1:
                    {
                        //获取单次的板载调试记录
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-null empty payload marks the end of the records: reading stops
                            // and no row is added.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            // Layout, read with pos advancing: six time bytes, a cell count and
                            // that many two-byte big-endian cell voltages, a temperature count and
                            // two-byte temperatures, then current, total voltage, remaining and
                            // full capacity at two bytes each, five status bytes, an optional fan
                            // byte, two skipped bytes and up to four more optional bytes. A frame
                            // too short for the fixed part throws, and the catch below ends
                            // reading.
                            try
                            {
                                byte[] bytes = _rpack.Bytes;
                                SinglePackData singlePack = new SinglePackData();
                                // Every record is tagged as pack 1, whatever the address of the
                                // reply.
                                singlePack.PackNo = 1;
                                int pos = 0;
                                //时间
                                string dateTime = string.Empty;
                                // The year byte is an offset from 2000 and the other fields print
                                // without zero padding, so a month byte of 3 prints as '3'; the
                                // 0xB1 reply pads the same fields to two digits.
                                dateTime += (ushort)(bytes[pos++] + 2000);
                                dateTime += "-";
                                dateTime += bytes[pos++].ToString();
                                dateTime += "-";
                                dateTime += bytes[pos++].ToString();
                                dateTime += " ";
                                dateTime += bytes[pos++].ToString();
                                dateTime += ":";
                                dateTime += bytes[pos++].ToString();
                                dateTime += ":";
                                dateTime += bytes[pos++].ToString();
                                singlePack.DataTime = dateTime;
                                // Index is the row's 1-based position, taken from the count of
                                // BoardData before this row is added.
                                singlePack.Index = BmsInstance.BoardData.Count() + 1;
                                //单体电压
                                int numVol = bytes[pos++];
                                for (int i = 0; i < numVol; i++)
                                {
                                    var bmsVol = (ushort)((bytes[pos++] << 8) + bytes[pos++]);
                                    singlePack.SingleBMSVoltages.Add(bmsVol);
                                }
                                //温度
                                int numTem = bytes[pos++];
                                for (int i = 0; i < numTem; i++)
                                {
                                    // Same 2730 offset as in the 0x42 reply, divided by 10 without
                                    // rounding: raw 2985 gives 25.5.
                                    var tem = ((ushort)((bytes[pos++] << 8) + bytes[pos++]) - 2730) / 10.0;
                                    singlePack.Temperatures.Add(tem);
                                }
                                //电流
                                singlePack.Current = (((ushort)(bytes[pos++] << 8) + bytes[pos++]));
                                //总压
                                singlePack.TotalVoltage = ((ushort)((bytes[pos++] << 8) + bytes[pos++])) / 1000.0;
                                //剩余容量
                                singlePack.RemainingCapacity = ((ushort)((bytes[pos++] << 8) + bytes[pos++])) * 10;
                                //满充容量
                                singlePack.FullCapacity = ((ushort)((bytes[pos++] << 8) + bytes[pos++])) * 10;
                                //SOC
                                var tempsoc = Math.Round(singlePack.RemainingCapacity / singlePack.FullCapacity * 100d, 0);
                                if (tempsoc > 100)
                                    tempsoc = 100;
                                if (tempsoc < 0)
                                    tempsoc = 0;
                                singlePack.SOC = tempsoc;
                                // Five status bytes are always present; the first also decides
                                // below how the current is read.
                                var systemStatus1 = bytes[pos++];
                                var systemStatus2 = bytes[pos++];
                                var errState = bytes[pos++];
                                var alarmState1 = bytes[pos++];
                                var alarmState2 = bytes[pos++];
                                byte fanStatus = 0;
                                // Each optional byte is read only while the array still holds one;
                                // missing ones stay 0.
                                if (bytes.Count() >= pos + 1)
                                    fanStatus = bytes[pos++];
                                // These two steps move pos past two bytes that are never read,
                                // even when the frame has already ended.
                                pos++;
                                pos++;
                                byte errMsg = 0;
                                if (bytes.Count() >= pos + 1)
                                    errMsg = bytes[pos++];
                                byte errmsg2 = 0;
                                if (bytes.Count() >= pos + 1)
                                    errmsg2 = bytes[pos++];
                                byte reasonState = 0;
                                if (bytes.Count() >= pos + 1)
                                    reasonState = bytes[pos++];
                                byte systemlockState = 0;
                                if (bytes.Count() >= pos + 1)
                                    systemlockState = bytes[pos++];
                                // Max, min and difference come from the cell list; a record with
                                // no cells makes Max throw, which the catch treats as the end of
                                // reading.
                                singlePack.SingleMaxVoltage = singlePack.SingleBMSVoltages.Max();
                                singlePack.SingleMinVoltage = singlePack.SingleBMSVoltages.Min();
                                singlePack.SingleVoltageDiff = singlePack.SingleMaxVoltage - singlePack.SingleMinVoltage;
                                // Texts come from base-class helpers: the fault text takes the
                                // error state plus the two optional error bytes, the protection
                                // text the two system bytes plus the fan byte, and the record
                                // reason combines the reason and lock bytes.
                                singlePack.ErrMsg = GetFaultStr(errState, errMsg, errmsg2);
                                singlePack.ProtectMsg = GetProtectStr(systemStatus1, systemStatus2, fanStatus);
                                singlePack.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                                singlePack.RecordReason = GetStatusStr(reasonState, systemlockState);
                                // When bit 0x40 of the first system byte is set, raw values 0xFFFC
                                // to 0xFFFF are shown as fixed texts and Current stays raw. Any
                                // other value, or any value when the bit is clear, is read as
                                // signed hundredths: raw 0xFF38 is -200 as a short and becomes -2.
                                if (((systemStatus1 & 0x40) == 0x40))
                                {
                                    switch (singlePack.Current)
                                    {
                                        case 0xFFFC:
                                            {
                                                singlePack.CurrentInfo = ">926";
                                                break;
                                            }
                                        case 0xFFFD:
                                            {
                                                singlePack.CurrentInfo = ">360";
                                                break;
                                            }
                                        case 0xFFFE:
                                            {
                                                singlePack.CurrentInfo = ">584";
                                                break;
                                            }
                                        case 0xFFFF:
                                            {
                                                singlePack.CurrentInfo = ">627";
                                                break;
                                            }
                                        default:
                                            {
                                                singlePack.Current = ((short)singlePack.Current) / 100d;
                                                singlePack.CurrentInfo = singlePack.Current.ToString();
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    singlePack.Current = ((short)singlePack.Current) / 100d;
                                    singlePack.CurrentInfo = singlePack.Current.ToString();
                                }
                                //发消息供BoardWindow订阅 为动态创建DataGrid列
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(singlePack.SingleBMSVoltages.Count(), singlePack.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is added on the UI thread, and the ScrollLast1 message
                                // is sent from the same queued action right after the add.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(singlePack);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception drops the partial record and ends board-record
                                // reading.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also ends reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }
                #endregion

                #region 读BMS时间
                // BMS clock reply.
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Six bytes: year as an offset from 2000 and the other fields padded
                            // to two digits, so a month byte of 3 becomes '03'.
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var dateTime = string.Empty;//时间
                            dateTime += (ushort)(bytes[0] + 2000);
                            dateTime += "-";
                            dateTime += bytes[1].ToString("D2");
                            dateTime += "-";
                            dateTime += bytes[2].ToString("D2");
                            dateTime += " ";
                            dateTime += bytes[3].ToString("D2");
                            dateTime += ":";
                            dateTime += bytes[4].ToString("D2");
                            dateTime += ":";
                            dateTime += bytes[5].ToString("D2");
                            BmsInstance.BMSTime = dateTime;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #endregion

                #region 单命令参数备份读写回应
                //写
                case 0xD0:
                    {
                        // Write acknowledgement for step 1 of the 15-step parameter backup. A
                        // nonzero num clears ShowExecuting and flashes ShowErr for 2 s; either way
                        // the progress text moves to Writing (1/15). The step number comes from
                        // the text, not from the opcode order.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                        }
                        break;
                    }
                //读
                case 0xD1:
                    {
                        // Read reply for step 1. The fields are parsed even when num is nonzero,
                        // after the error flag has been raised.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                            // Layout: an enable byte, three big-endian values divided by 1000 and
                            // shown with three decimals, then one delay byte times 100. Raw 3650
                            // becomes '3.650' and a delay byte of 5 becomes '500'.
                            var pswByte = _rpack.Bytes;
                            int reqindex = 0;
                            // FormCfg1[0] receives this block; the reads labelled steps 2, 4 and 3
                            // fill FormCfg1[1], [2] and [3] with the same layout.
                            BmsInstance.FormCfg1[0].IsEnable = pswByte[reqindex++] != 0;
                            ushort prewarn = (ushort)((pswByte[reqindex++] << 8) + pswByte[reqindex++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(prewarn / 1000.0, 3)).ToString("F3"));
                            ushort precheck = (ushort)((pswByte[reqindex++] << 8) + pswByte[reqindex++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(precheck / 1000.0, 3)).ToString("F3"));
                            ushort problN = (ushort)((pswByte[reqindex++] << 8) + pswByte[reqindex++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(problN / 1000.0, 3)).ToString("F3"));
                            byte revpro = (pswByte[reqindex++]);
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue(((int)(revpro * 100)).ToString());
                        }
                        break;
                    }
                //写
                case 0xD2:
                    {
                        // Step 2 write acknowledgement, handled like 0xD0.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                        }
                        break;
                    }
                //读
                case 0xD3:
                    {
                        // Step 2 read: same layout as 0xD1, stored in FormCfg1[1].
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                            var soctByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.FormCfg1[1].IsEnable = soctByte[reqindex++] != 0;
                            ushort prewarn = (ushort)((soctByte[reqindex++] << 8) + soctByte[reqindex++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(prewarn / 1000.0, 3)).ToString("F3"));
                            ushort precheck = (ushort)((soctByte[reqindex++] << 8) + soctByte[reqindex++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(precheck / 1000.0, 3)).ToString("F3"));
                            ushort problN = (ushort)((soctByte[reqindex++] << 8) + soctByte[reqindex++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(problN / 1000.0, 3)).ToString("F3"));
                            byte revpro = (soctByte[reqindex++]);
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue(((int)(revpro * 100)).ToString());
                        }
                        break;
                    }
                //写
                case 0xD4:
                    {
                        // Write acknowledgement labelled step 4 of 15, although its opcode comes
                        // before 0xD6, which is labelled step 3.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                        }
                        break;
                    }
                //读
                case 0xD5:
                    {
                        // Step 4 read: same layout as 0xD1, stored in FormCfg1[2].
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                            var acinByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.FormCfg1[2].IsEnable = acinByte[reqindex++] != 0;
                            ushort prewarn = (ushort)((acinByte[reqindex++] << 8) + acinByte[reqindex++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(prewarn / 1000.0, 3)).ToString("F3"));
                            ushort precheck = (ushort)((acinByte[reqindex++] << 8) + acinByte[reqindex++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(precheck / 1000.0, 3)).ToString("F3"));
                            ushort problN = (ushort)((acinByte[reqindex++] << 8) + acinByte[reqindex++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(problN / 1000.0, 3)).ToString("F3"));
                            byte revpro = (acinByte[reqindex++]);
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue(((int)(revpro * 100)).ToString());
                        }
                        break;
                    }
                //写
                case 0xD6:
                    {
                        // Write acknowledgement labelled step 3.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                        }
                        break;
                    }
                //读
                case 0xD7:
                    {
                        // Step 3 read: same layout as 0xD1, stored in FormCfg1[3].
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                            var chaByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.FormCfg1[3].IsEnable = chaByte[reqindex++] != 0;
                            ushort prewarn = (ushort)((chaByte[reqindex++] << 8) + chaByte[reqindex++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(prewarn / 1000.0, 3)).ToString("F3"));
                            ushort precheck = (ushort)((chaByte[reqindex++] << 8) + chaByte[reqindex++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(precheck / 1000.0, 3)).ToString("F3"));
                            ushort problN = (ushort)((chaByte[reqindex++] << 8) + chaByte[reqindex++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(problN / 1000.0, 3)).ToString("F3"));
                            byte revpro = (chaByte[reqindex++]);
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue(((int)(revpro * 100)).ToString());
                        }
                        break;
                    }
                //写
                case 0xD8:
                    {
                        // Step 5 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                        }
                        break;
                    }
                //读
                case 0xD9:
                    {
                        // Step 5 read into BmsCfgs[0]: an enable byte, two raw big-endian values
                        // stored unscaled, then a delay byte times 100. Bytes 01 00 64 00 C8 03
                        // give enabled, 100, 200 and 300.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                            var moduleOverCurrentFaultByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = moduleOverCurrentFaultByte[reqindex++] != 0;
                            ushort deltacur = (ushort)((moduleOverCurrentFaultByte[reqindex++] << 8) + moduleOverCurrentFaultByte[reqindex++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(deltacur);
                            ushort chdecur = (ushort)((moduleOverCurrentFaultByte[reqindex++] << 8) + moduleOverCurrentFaultByte[reqindex++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(chdecur);
                            byte revpro = (moduleOverCurrentFaultByte[reqindex++]);
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue((int)(revpro * 100));
                        }
                        break;
                    }
                //写
                case 0xDA:
                    {
                        // Step 6 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                        }
                        break;
                    }
                //读
                case 0xDB:
                    {
                        // Step 6 read into BmsCfgs[2].
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                            var currentFaultByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = currentFaultByte[reqindex++] != 0;
                            // The two values are signed 16-bit and stored as absolute values, so
                            // raw FC 18, which is -1000, is shown as 1000; the delay byte is
                            // multiplied by 100.
                            short firstCurrent = (short)((currentFaultByte[reqindex++] << 8) + currentFaultByte[reqindex++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(firstCurrent));
                            short secondCurrent = (short)((currentFaultByte[reqindex++] << 8) + currentFaultByte[reqindex++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(secondCurrent));
                            byte revpro = (currentFaultByte[reqindex++]);
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(revpro * 100);
                        }
                        break;
                    }
                //写
                case 0xDC:
                    {
                        // Step 9 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                        }
                        break;
                    }
                //读
                case 0xDD:
                    {
                        // Step 9 read: six temperature values sharing one enable byte.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                            var moduleOverTemFaultByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.FormCfg2[0].IsEnable = moduleOverTemFaultByte[reqindex++] != 0;
                            // Each value is raw divided by 10, rounded to two decimals, minus 273,
                            // shown with two decimals: raw 3232 gives 323.2 - 273 and the text
                            // '50.20'.
                            ushort prewarn = (ushort)((moduleOverTemFaultByte[reqindex++] << 8) + moduleOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(prewarn / 10.0, 2) - 273).ToString("F2"));
                            ushort precheck = (ushort)((moduleOverTemFaultByte[reqindex++] << 8) + moduleOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(precheck / 10.0, 2) - 273).ToString("F2"));
                            ushort problN = (ushort)((moduleOverTemFaultByte[reqindex++] << 8) + moduleOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(problN / 10.0, 2) - 273).ToString("F2"));
                            // The second group of three values goes to FormCfg2[2], which copies
                            // the enable flag of FormCfg2[0] because the frame carries only one
                            // enable byte.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort disprewarn = (ushort)((moduleOverTemFaultByte[reqindex++] << 8) + moduleOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(disprewarn / 10.0, 2) - 273).ToString("F2"));
                            ushort discheck = (ushort)((moduleOverTemFaultByte[reqindex++] << 8) + moduleOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(discheck / 10.0, 2) - 273).ToString("F2"));
                            ushort disproblN = (ushort)((moduleOverTemFaultByte[reqindex++] << 8) + moduleOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(disproblN / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                //写
                case 0xDE:
                    {
                        // Step 10 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                        }
                        break;
                    }
                //读
                case 0xDF:
                    {
                        // Step 10 read: same six-value layout and conversion as 0xDD, into
                        // FormCfg2[1] and then FormCfg2[3], which copies the enable flag of [1].
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                            var envOverTemFaultByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.FormCfg2[1].IsEnable = envOverTemFaultByte[reqindex++] != 0;
                            ushort prewarn = (ushort)((envOverTemFaultByte[reqindex++] << 8) + envOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(prewarn / 10.0, 2) - 273).ToString("F2"));
                            ushort precheck = (ushort)((envOverTemFaultByte[reqindex++] << 8) + envOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(precheck / 10.0, 2) - 273).ToString("F2"));
                            ushort problN = (ushort)((envOverTemFaultByte[reqindex++] << 8) + envOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(problN / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort disprewarn = (ushort)((envOverTemFaultByte[reqindex++] << 8) + envOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(disprewarn / 10.0, 2) - 273).ToString("F2"));
                            ushort discheck = (ushort)((envOverTemFaultByte[reqindex++] << 8) + envOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(discheck / 10.0, 2) - 273).ToString("F2"));
                            ushort disproblN = (ushort)((envOverTemFaultByte[reqindex++] << 8) + envOverTemFaultByte[reqindex++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(disproblN / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                //写
                case 0xE2:
                    {
                        // Step 7 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                        }
                        break;
                    }
                //读
                case 0xE3:
                    {
                        // Step 7 read with no enable byte: two pairs of a signed 16-bit value,
                        // stored as absolute, and a delay byte times 25.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                            var deviationByte = _rpack.Bytes;
                            int reqindex = 0;
                            short firstValue = (short)((deviationByte[reqindex++] << 8) + deviationByte[reqindex++]);
                            // The first pair goes to BmsCfgs[2] items 3 and 4, the second to
                            // BmsCfgs[0] items 3 and 4; a delay byte of 4 gives 100.
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(firstValue));
                            byte firstDelay = (deviationByte[reqindex++]);
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(firstDelay * 25);
                            short secondValue = (short)((deviationByte[reqindex++] << 8) + deviationByte[reqindex++]);
                            BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(secondValue));
                            byte secondDelay = (deviationByte[reqindex++]);
                            BmsInstance.BmsCfgs[0].Configs[4].SetValue(secondDelay * 25);
                        }
                        break;
                    }
                //写
                case 0xE4:
                    {
                        // Step 11 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                        }
                        break;
                    }
                //读
                case 0xE5:
                    {
                        // Step 11 read: one byte times 25 into BmsCfgs[2] item 5, so a byte of 8
                        // gives 200; any later bytes are ignored.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                            var chaDeviationProtectByte = _rpack.Bytes;
                            int reqindex = 0;
                            byte revpro = (chaDeviationProtectByte[reqindex]);
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(revpro * 25);
                        }
                        break;
                    }
                //写
                case 0xA8:
                    {
                        // Step 13 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                        }
                        break;
                    }
                //读
                case 0xA0:
                    {
                        // Step 13 read: a voltage divided by 1000 and a raw delay, both
                        // big-endian, into BmsCfgs[3] items 2 and 3. Bytes 0D 48 00 0A give 3.4
                        // and 10.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                            var voltageParamByte = _rpack.Bytes;
                            int reqindex = 0;
                            ushort voltage = (ushort)((voltageParamByte[reqindex++] << 8) + voltageParamByte[reqindex++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.0);
                            ushort delay = (ushort)((voltageParamByte[reqindex++] << 8) + voltageParamByte[reqindex++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay);
                        }
                        break;
                    }
                //写
                case 0xB5:
                    {
                        // Step 12 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                        }
                        break;
                    }
                //读
                case 0xB6:
                    {
                        // Step 12 read: same two-value layout as 0xA0, into BmsCfgs[3] items 0 and
                        // 1.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                            var voltageParamByte = _rpack.Bytes;
                            int reqindex = 0;
                            ushort voltage = (ushort)((voltageParamByte[reqindex++] << 8) + voltageParamByte[reqindex++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(voltage / 1000.0);
                            ushort delay = (ushort)((voltageParamByte[reqindex++] << 8) + voltageParamByte[reqindex++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(delay);
                        }
                        break;
                    }
                //写
                case 0xAE:
                    {
                        // Step 8 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                        }
                        break;
                    }
                //读
                case 0xAF:
                    {
                        // Step 8 read into BmsCfgs[1]: a value divided by 1000, a raw big-endian
                        // time, and one byte stored as it is.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                            var deviationProtectByte = _rpack.Bytes;
                            int reqindex = 0;
                            ushort deviaP = (ushort)((deviationProtectByte[reqindex++] << 8) + deviationProtectByte[reqindex++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(deviaP / 1000.0);
                            ushort deviaT = (ushort)((deviationProtectByte[reqindex++] << 8) + deviationProtectByte[reqindex++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(deviaT);
                            byte envOverTemFaultEn = (deviationProtectByte[reqindex++]);
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(envOverTemFaultEn);
                        }
                        break;
                    }
                //写
                case 0xE0:
                    {
                        // Step 14 write acknowledgement.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                        }
                        break;
                    }
                //读
                case 0xE1:
                    {
                        // Step 14 read: an enable byte plus three temperature values with the same
                        // raw / 10 - 273 conversion as 0xDD, into FormCfg2[4].
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                            var socRayCurveByte = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.FormCfg2[4].IsEnable = socRayCurveByte[reqindex++] != 0;
                            ushort prewarn = (ushort)((socRayCurveByte[reqindex++] << 8) + socRayCurveByte[reqindex++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(prewarn / 10.0, 2) - 273).ToString("F2"));
                            ushort precheck = (ushort)((socRayCurveByte[reqindex++] << 8) + socRayCurveByte[reqindex++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(precheck / 10.0, 2) - 273).ToString("F2"));
                            ushort problN = (ushort)((socRayCurveByte[reqindex++] << 8) + socRayCurveByte[reqindex++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(problN / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                #endregion

                #region 一字令备份读写回应

                #region 写

                // One-command backup write. ShowExecuting is cleared at once and the progress text
                // emptied, ending the stepwise Writing (n/15) display.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                        break;
                    }
                #endregion
                #region 读

                // One-command backup read: ShowExecuting is cleared and the progress text emptied
                // whatever num is.
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            // An enable byte and six temperature values converted as in 0xDD; the
                            // first three fill FormCfg2[6], the next three FormCfg2[5], which
                            // copies the enable flag.
                            var oneCommandPara = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.FormCfg2[6].IsEnable = oneCommandPara[reqindex++] != 0;
                            ushort prewarn = (ushort)((oneCommandPara[reqindex++] << 8) + oneCommandPara[reqindex++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(prewarn / 10.0, 2) - 273).ToString("F2"));
                            ushort precheck = (ushort)((oneCommandPara[reqindex++] << 8) + oneCommandPara[reqindex++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(precheck / 10.0, 2) - 273).ToString("F2"));
                            ushort problN = (ushort)((oneCommandPara[reqindex++] << 8) + oneCommandPara[reqindex++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(problN / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort prewarn1 = (ushort)((oneCommandPara[reqindex++] << 8) + oneCommandPara[reqindex++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(prewarn1 / 10.0, 2) - 273).ToString("F2"));
                            ushort precheck1 = (ushort)((oneCommandPara[reqindex++] << 8) + oneCommandPara[reqindex++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(precheck1 / 10.0, 2) - 273).ToString("F2"));
                            ushort problN1 = (ushort)((oneCommandPara[reqindex++] << 8) + oneCommandPara[reqindex++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(problN1 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                #endregion

                #endregion

                #region 获取均衡参数信息
                // Equalisation parameters: three big-endian values, each multiplied by 10, into
                // SystemCfgs[5] items 0 to 2, so raw 350 gives 3500.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var equParam = _rpack.Bytes;
                            int reqindex = 0;

                            ushort preWarn = (ushort)((equParam[reqindex++] << 8) + equParam[reqindex++]);
                            // Here SetValue is a property on SystemCfgs configs, unlike the
                            // SetValue method called on BmsCfgs configs above.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = preWarn*10;
                            ushort preTrig = (ushort)((equParam[reqindex++] << 8) + equParam[reqindex++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = preTrig * 10;
                            ushort preExit = (ushort)((equParam[reqindex++] << 8) + equParam[reqindex++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = preExit * 10;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #endregion

                #region 查询必要的采样信息 采样方式
                // Sampling reply: one big-endian value, stored unscaled in SystemCfgs[3] item 0;
                // any further bytes are ignored.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var samplingInfo = _rpack.Bytes;
                            int reqindex = 0;
                            ushort temn = (ushort)((samplingInfo[reqindex++] << 8) + samplingInfo[reqindex++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = temn;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #endregion

                #region 读协议类型
                // Protocol type reply.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Each byte of an exact 3-byte payload is stored as read, so 02 05 00
                            // gives CAN 2, RS485 5 and mode 0; any other length sets all three to
                            // -1.
                            var protocolinfo = _rpack.Bytes;
                            int reqindex = 0;
                            //长度 Length:3 数据域:BMS通讯协议类型ID+BMS 485通讯协议类型ID+模式
                            if (protocolinfo.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = protocolinfo[reqindex++];
                                BmsInstance.ProtocolSetting.RS485Protocol = protocolinfo[reqindex++];
                                BmsInstance.ProtocolSetting.Mode = protocolinfo[reqindex++];//模式的编号本身就是从0开始
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;//表示该产品不支持模式
                            }
                        }
                        break;
                    }
                #endregion
                #region 查询所有的通讯协议
                // Protocol list reply.
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            // Two count-prefixed lists: the first byte is the number of CAN
                            // serials that follow, then a byte gives the RS485 count and its
                            // serials. Bytes 02 03 07 01 09 give CAN serials 3 and 7 and RS485
                            // serial 9. New items are added to whatever the lists already hold.
                            int pos = 0;

                            byte canProective = (byte)bytes[pos++];
                            BmsInstance.CANProtocolNumber = canProective;
                            for (int i = 0; i < canProective; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[pos++]));//把后面的CAN协议序号加入CANProtocolList                              
                            }
                            byte rs485Proective = (byte)bytes[pos++];
                            BmsInstance.RS485ProtocolNumber = rs485Proective;
                            for (int i = 0; i < rs485Proective; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[pos++]));//把后面的485协议序号加入RS485ProtocolList                              
                            }
                        }
                        break;
                    }
                #endregion
                #region 读取某一种通讯协议
                // Protocol name reply.
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            int pos = 0;
                            string hex;
                            byte protocolCount = (byte)(bytes[pos++]);
                            // PACKCOMMAND is the request that produced this reply: byte 0 picks
                            // plain ASCII names when 0, otherwise the encoding test below; byte 1
                            // picks the RS485 list when 0x01, otherwise the CAN list; byte 2 is
                            // the count asked for.
                            bool utfFlag = (_rpack.PACKCOMMAND[0] == 0) ? true : false;
                            // The reply is applied only when its first byte equals the requested
                            // count; otherwise nothing changes.
                            if (protocolCount == _rpack.PACKCOMMAND[2])
                            {
                                var protocolItems = ((_rpack.PACKCOMMAND[1] == 0x01) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList);
                                // Each entry is one serial byte then a name ending at a NUL byte
                                // or at the end of the payload.
                                for (byte i = 0; i < protocolCount; i++)
                                {
                                    byte protocolNumber = bytes[pos++];
                                    string protocolInfo = "";
                                    if (utfFlag)
                                    {
                                        while (pos < bytes.Length)
                                        {
                                            var char1 = Encoding.ASCII.GetString(bytes, pos++, 1);
                                            if (char1 == "\0")
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                protocolInfo += char1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        List<byte> protocolHex = new List<byte>();
                                        while (pos < bytes.Length)
                                        {
                                            byte char1 = bytes[pos++];
                                            if (char1 == 0x00)
                                            {
                                                break;//中止
                                            }
                                            else
                                            {
                                                protocolHex.Add(char1);
                                            }
                                        }
                                        // The hex text starts with 'E' when the first name byte
                                        // lies between 0xE0 and 0xEF; such names decode as UTF-8
                                        // and all others as GB2312. An empty name gives empty hex
                                        // and takes the GB2312 path.
                                        hex = BitConverter.ToString(protocolHex.ToArray()).Replace("-", "");
                                        if (hex.StartsWith("E"))
                                        {
                                            
                                            protocolInfo=Encoding.UTF8.GetString(protocolHex.ToArray());
                                        }
                                        else
                                        {
                                            protocolInfo=(Encoding.GetEncoding("GB2312").GetString(protocolHex.ToArray()));
                                        }
                                    }

                                    // The name goes to the first item with that serial; a serial
                                    // not in the list is skipped after its name has been consumed.
                                    var cp = protocolItems.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (cp != null)
                                    {
                                        cp.ProtocolName = protocolInfo;
                                    }
                                }
                            }
                        }
                        break;
                    }
                #endregion
                #region 读取当前使用的通讯协议
                // Reply with the protocols in use.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int pos = 0;
                        // Two bytes, each a serial turned into its index in the matching list.
                        // With CAN serials 3, 7 and 9 a byte of 7 sets CanProtocol to 1. A serial
                        // not in its list leaves that setting unchanged.
                        if (bytes.Length == 2)
                        {
                            byte canProtocol = (byte)bytes[pos++];  //协议编号
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Protocol = (byte)bytes[pos++];//协议编号
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths, including the one that sets -1 for
                            // an unexpected length.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                #endregion
                #region 读取远程通讯模块远端设备状态
                // Remote module status.
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // Instead of calling RestoreStatus, this clears the selected pack's
                        // communication counter and marks the frame analysed; a nonzero num only
                        // flashes the error flag.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var encSt = _rpack.Bytes;
                            int dataIndex = 0;
                            // A first byte of 1 means data follow: a status code, a 6-byte MAC,
                            // then length-prefixed ASCII fields in the order SN and DC, a one-byte
                            // channel, then software and hardware version, each stored in
                            // SystemCfgs[8]. dataIndex moves past each field by its length byte.
                            if (encSt[dataIndex++] == 1)
                            {
                                byte status = encSt[dataIndex++];
                                switch (status)
                                {
                                    case 0x00: { BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline"); break; }
                                    case 0x01: { BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork"); break; }
                                    case 0x02: { BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting"); break; }
                                    case 0x03: { BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online"); break; }
                                    case 0x04: { BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound"); break; }
                                    // Unlisted codes show the literal text Unknown instead of a
                                    // language resource.
                                    default: { BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown"; break; }
                                }
                                byte[] macBytes = new byte[6];
                                Array.Copy(_rpack.Bytes, dataIndex, macBytes, 0, 6);
                                // The MAC is shown as hex with the dashes removed, so bytes 01 AB
                                // 02 CD 03 EF become '01AB02CD03EF'.
                                string macStr = BitConverter.ToString(macBytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macStr;
                                dataIndex += 6;
                                byte lenOfSN = encSt[dataIndex++];
                                string readSN = (Encoding.ASCII.GetString(_rpack.Bytes, dataIndex, lenOfSN)?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = readSN;
                                dataIndex += lenOfSN;
                                byte lenOfDC = encSt[dataIndex++];
                                string readDC = (Encoding.ASCII.GetString(_rpack.Bytes, dataIndex, lenOfDC)?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = readDC;
                                dataIndex += lenOfDC;
                                byte ch = encSt[dataIndex++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = ch.ToString();
                                byte lenSoV = encSt[dataIndex++];
                                string readSoftVer = (Encoding.ASCII.GetString(_rpack.Bytes, dataIndex, lenSoV)?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = readSoftVer;
                                dataIndex += lenSoV;
                                byte lenHardV = encSt[dataIndex++];
                                string readHardVer = (Encoding.ASCII.GetString(_rpack.Bytes, dataIndex, lenHardV)?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = readHardVer;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (encSt[0] == 0)//不支持不回退状态码
                            {
                                // A first byte of 0 raises ShowUnSup for 2 s; any other first byte
                                // flashes the error flag.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else//其他错误
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                #endregion
                #region 读取用户自定义信息
                // User-defined info.
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            // Same envelope as 0x64: after a leading 1, a length byte and that
                            // many ASCII bytes go to SystemCfgs[9] item 0.
                            var encUDinfoSt = _rpack.Bytes;
                            int dataIndex = 0;
                            if (encUDinfoSt[dataIndex++] == 1)
                            {
                                byte lenOfUDinfo = encUDinfoSt[dataIndex++];
                                string readUDinfo = (Encoding.ASCII.GetString(_rpack.Bytes, dataIndex, lenOfUDinfo)?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = readUDinfo;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (encUDinfoSt[0] == 0)//不支持不回退状态码
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else//其他错误
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                #endregion
                #region 蓝牙WIFI设置
                // Bluetooth and WiFi replies.
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var encUBluesWifiByte = _rpack.Bytes;
                            // Here the success flag is payload byte 5: 0 is success, 1 is
                            // unsupported and anything else an error, unlike 0x64 and 0x66, where
                            // byte 0 equal to 1 is success.
                            if (encUBluesWifiByte[5] == 0)//成功标志位
                            {
                                // The sub-request is the big-endian value of bytes 3 and 4; the
                                // three values handled below are compared in decimal.
                                int reqindex = (encUBluesWifiByte[3] << 8) + encUBluesWifiByte[4];
                                switch (reqindex)
                                {
                                    case 3843:
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        }
                                    case 3844:
                                        {
                                            // Byte 8 above zero is shown as a number followed by '
                                            // dbm*(-1)', so 65 shows '65 dbm*(-1)'; zero stores
                                            // the name-error text and flashes the error flag. 3844
                                            // writes SystemCfgs[10] and 3845 SystemCfgs[11].
                                            if (encUBluesWifiByte[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = encUBluesWifiByte[8] + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        }
                                    case 3845:
                                        {
                                            if (encUBluesWifiByte[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = encUBluesWifiByte[8] + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        }
                                    // An unknown sub-request flashes the error flag.
                                    default:
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });

                                            break;
                                        }
                                }
                            }

                            else if (encUBluesWifiByte[5] == 1)//不支持不回退状态码
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else//其他错误
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                #endregion
                #region 透传设置-0x68
                // Pass-through settings reply.
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                            taskManager.communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            taskManager.Analysed = true;
                            // IsPassThrough is set and the selected pack's counters cleared; this
                            // path never calls RestoreStatus.
                            taskManager.IsPassThrough = true;
                            taskManager.TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] encSt = _rpack.Bytes;
                            //状态
                            byte inquiredState = encSt[4];
                            string info = "";
                            //获取总长度
                            int PacketSize = (encSt[5] << 8) + encSt[6];

                            int reqindex = (encSt[2] << 8) + encSt[3];

                            switch (reqindex)
                            {
                                case 0x500://读取GPS状态
                                    {
                                        // Status flags are read from bytes 7 to 18, each true only
                                        // when exactly 1; byte 13 is not read, and byte 8 is
                                        // stored as a number.
                                        if (encSt[7] == 1)
                                        {
                                            BmsInstance.DMParameter.GpsSignal = ResourceManager.Current.GetStringResourceByKey("DM_Valid");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.GpsSignal = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        }
                                        BmsInstance.DMParameter.Signal = encSt[8].ToString();
                                        if (encSt[9] == 1)
                                        {
                                            BmsInstance.DMParameter.SimCard = ResourceManager.Current.GetStringResourceByKey("DM_Valid");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.SimCard = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        }
                                        if (encSt[10] == 1)
                                        {
                                            BmsInstance.DMParameter.NetworkReg = ResourceManager.Current.GetStringResourceByKey("DM_Successful");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.NetworkReg = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        }
                                        if (encSt[11] == 1)
                                        {
                                            BmsInstance.DMParameter.Tcp = ResourceManager.Current.GetStringResourceByKey("DM_Successful");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.Tcp = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        }
                                        if (encSt[12] == 1)
                                        {
                                            BmsInstance.DMParameter.ServerTimeOut = ResourceManager.Current.GetStringResourceByKey("DM_Yes");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.ServerTimeOut = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        }
                                        if (encSt[14] == 1)
                                        {
                                            BmsInstance.DMParameter.NetWork = ResourceManager.Current.GetStringResourceByKey("DM_Yes");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.NetWork = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        }
                                        if (encSt[15] == 1)
                                        {
                                            BmsInstance.DMParameter.ModuleStatus = ResourceManager.Current.GetStringResourceByKey("DM_Restarting");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.ModuleStatus = ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                        }
                                        if (encSt[16] == 1)
                                        {
                                            BmsInstance.DMParameter.GpsStatus = ResourceManager.Current.GetStringResourceByKey("DM_Restarting");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.GpsStatus = ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                        }
                                        if (encSt[17] == 1)
                                        {
                                            BmsInstance.DMParameter.SimStatus = ResourceManager.Current.GetStringResourceByKey("DM_Yes");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.SimStatus = ResourceManager.Current.GetStringResourceByKey("DM_No");
                                        }
                                        if (encSt[18] == 1)
                                        {
                                            BmsInstance.DMParameter.ModuleSwitch = ResourceManager.Current.GetStringResourceByKey("DM_Yes");
                                        }
                                        else
                                        {
                                            BmsInstance.DMParameter.ModuleSwitch = ResourceManager.Current.GetStringResourceByKey("DM_No");
                                        }

                                        break;
                                    }
                                case 0x502://读取服务器IP&端口
                                    {
                                        // Server address: 40 ASCII bytes from byte 7 and 6 from
                                        // byte 47, joined with ':'; padding bytes inside them are
                                        // kept.
                                        string readIp1 = Encoding.ASCII.GetString(encSt, 7, 40) ?? "";
                                        string readIp2 = Encoding.ASCII.GetString(encSt, 47, 6) ?? "";
                                        BmsInstance.DMParameter.ReadIp = readIp1 + ":" + readIp2;
                                        
                                        break;
                                    }
                                case 0x503://读取卫星数
                                    {
                                        // Two big-endian bytes: 01 2C gives 300.
                                        BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (encSt[7] << 8) + encSt[8];
                                        break;
                                    }
                                case 0x505://读取里程
                                    {
                                        BmsInstance.DMParameter.ReadMileage = (encSt[7] << 8) + encSt[8];
                                        break;
                                    }
                                case 0x506://读取ICCID
                                    {
                                        // ASCII text of PacketSize bytes starting at byte 7; the
                                        // text sub-requests below read the same way.
                                        BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(encSt, 7, PacketSize) ?? "";
                                        break;
                                    }
                                case 0x507://读取GPS服务参数
                                    {
                                        BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(encSt, 7, PacketSize) ?? "";
                                        break;
                                    }
                                case 0x509://读取配置信息
                                    {
                                        BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(encSt, 7, PacketSize) ?? "";
                                        break;
                                    }
                                case 0x50B://读取板载记录开启与否
                                    {
                                        // A single byte, stored as it is.
                                        BmsInstance.DMParameter.ReadLoggingTime = encSt[7];
                                        break;
                                    }
                                case 0x50C://读取板载记录命令
                                    {
                                        BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(encSt, 7, PacketSize) ?? "";
                                        break;
                                    }
                                case 0x50F://读取备用IP&端口
                                    {
                                        string readIp1 = Encoding.ASCII.GetString(encSt, 7, 40) ?? "";
                                        string readIp2 = Encoding.ASCII.GetString(encSt, 47, 6) ?? "";
                                        BmsInstance.DMParameter.ReadOtherIp = readIp1 + ":" + readIp2;
                                    }
                                    break;
                                case 0x511://读取数据上报频率
                                    {
                                        // Two big-endian 32-bit values from bytes 7 to 10 and 11
                                        // to 14; 00 00 01 2C gives 300.
                                        BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (encSt[7] << 24) + (encSt[8] << 16) + (encSt[9] << 8) + encSt[10];
                                        BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (encSt[11] << 24) + (encSt[12] << 16) + (encSt[13] << 8) + encSt[14];
                                        break;
                                    }
                                case 0x513://读取APN接入点名称
                                    {
                                        BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(encSt, 7, PacketSize) ?? "";
                                        break;
                                    }
                                case 0x580://读取蓝牙命令数据
                                    {
                                        BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(encSt, 7, PacketSize) ?? "";
                                        break;
                                    }
                                case 0x581://蓝牙固件升级命令
                                    {
                                        BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(encSt, 7, PacketSize) ?? "";
                                        // Only this sub-request fills info, so only its failure
                                        // notice carries a detail text; states 1 to 5 map to fixed
                                        // English messages.
                                        switch (inquiredState)
                                        {
                                            case 0x00: info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful"); break;
                                            case 0x01: info = "CHKSUM ERROR"; break;
                                            case 0x02: info = "WRITE FLASH ERROR"; break;
                                            case 0x03: info = "FLASH ADDRESS ERROR"; break;
                                            case 0x04: info = "UPDATA ERROR"; break;
                                            case 0x05: info = "OTHER ERROR"; break;
                                        }
                                        break;
                                    }
                            }
                            // State 0 shows a success notice and anything else a warning, both
                            // queued to the UI thread; ShowExecuting is cleared either way.
                            if (inquiredState == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("ExecutionFailed")} {info}", ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning);
                                });
                            }
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {

                        // Exceptions are not handled here; throw passes them to the caller with
                        // their original stack.
                        throw;
                    }
                    break;
                #endregion

                #region 透传升级-0x69
                // Second pass-through family.
                case 0x69:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                            taskManager.communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            taskManager.Analysed = true;
                            taskManager.IsPassThrough = true;
                            taskManager.TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] encSt = _rpack.Bytes;
                            //状态码
                            byte cmdValue = encSt[0];
                            string info = "";
                            //获取DATA长度
                            int dataLength = (encSt[1] << 8) | (encSt[2]);
                            //DATA
                            var dataBytes = encSt.Skip(3).Take(dataLength).ToArray();
                            switch (cmdValue)
                            {
                                // Values 0x01, 0x06 and 0x08 carry nothing to store.
                                case 0x01:
                                case 0x06:
                                case 0x08:
                                    break;
                                case 0x02: //查询DID
                                    {
                                        // Text fields drop CR, LF, NUL and spaces before being
                                        // stored.
                                        BmsInstance.DMParameter.XcReadDid = Encoding.ASCII.GetString(dataBytes).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    }
                                case 0x03: //查询配网状态
                                    {
                                        byte[] status = dataBytes;
                                        // Byte 0 of the data is the provisioning state; codes
                                        // above 0x05 leave info empty.
                                        switch (status[0])
                                        {
                                            case 0x00: info = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("In distribution mode"); break;
                                            case 0x01: info = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("Wifi is already connected"); break;
                                            case 0x02: info = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("Already connected to the platform"); break;
                                            case 0x03: info = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("Wrong wifi password"); break;
                                            case 0x04: info = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)"); break;
                                            case 0x05: info = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network"); break;
                                        }
                                        BmsInstance.DMParameter.XcReadNetWorkStatus = info;

                                        // Byte 1 is the MAC text length and the text starts at
                                        // byte 2; it is split into two-character groups joined by
                                        // ':', so 'A1B2C3' becomes 'A1:B2:C3' and an odd trailing
                                        // character is dropped.
                                        string hexMac = Encoding.ASCII.GetString(dataBytes.Skip(2).Take(dataBytes[1])
                                        .ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                        string macAddress = string.Join(":", Enumerable.Range(0, hexMac.Length / 2)
                                            .Select(i => hexMac.Substring(i * 2, 2)));
                                        BmsInstance.DMParameter.XcReadMac = macAddress;
                                        // The SN length sits right after the MAC text, at 2 +
                                        // length, and the SN starts at 3 + length.
                                        BmsInstance.DMParameter.XcReadDistributionNetworkSn = Encoding.ASCII.GetString(dataBytes.Skip(3 + dataBytes[1]).Take(dataBytes[2 + dataBytes[1]])
                                        .ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    }
                                case 0x04: //查询平台读取版本
                                    {
                                        BmsInstance.DMParameter.XcSoftwareVersion = Encoding.ASCII.GetString(dataBytes).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    }
                                case 0x05://查询ssid、password配置信息
                                    {
                                        // Byte 0 is the SSID length, then the SSID; the next byte
                                        // is the password length, then the password. With an SSID
                                        // length of 4 the SSID is bytes 1 to 4, the password
                                        // length byte 5 and the password starts at byte 6.
                                        BmsInstance.DMParameter.XcReadSsid = Encoding.ASCII.GetString(dataBytes.Skip(1).Take(dataBytes[0])
                                            .ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        BmsInstance.DMParameter.XcReadPassword = Encoding.ASCII.GetString(dataBytes.Skip(1 + dataBytes[0] + 1).Take(dataBytes[1 + dataBytes[0]])
                                            .ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    }
                                case 0x07://查询licence号
                                    {
                                        BmsInstance.DMParameter.XcReadLicense = Encoding.ASCII.GetString(dataBytes).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                        break;
                                    }
                                // The status code is data byte 2; the message is stored in
                                // XcReadRssi, the same property that 0x31 fills with a number.
                                case 0x30: //配网代理状态
                                    {
                                        string statusMessage = string.Empty;
                                        switch (dataBytes[2])
                                        {
                                            case 0x01: statusMessage = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("No production test WiFi was found"); break;
                                            case 0x02: statusMessage = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing"); break;
                                            case 0x03: statusMessage = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform"); break;
                                            case 0x04: statusMessage = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)"); break;
                                            case 0x05: statusMessage = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test"); break;
                                            case 0x06: statusMessage = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded"); break;
                                            case 0x07: statusMessage = LorlaTec.Common.GlobalMaster.GetStringResourceByKey("Upgrading now"); break;
                                        }
                                        BmsInstance.DMParameter.XcReadRssi = statusMessage;
                                        break;
                                    }
                                case 0x31: //获取配网代理 RSSI
                                    {
                                        // The data are big-endian; on a little-endian machine the
                                        // array is reversed before ToInt32 reads its first four
                                        // bytes, so for four bytes 00 00 00 2A the value is 42.
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            Array.Reverse(dataBytes); // 反转字节数组
                                        }
                                        int intValue = BitConverter.ToInt32(dataBytes, 0);
                                        BmsInstance.DMParameter.XcReadRssi = intValue.ToString();
                                        break;
                                    }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                #endregion

                #region 写压差故障检测回应 - 0x6C
                // Write reply for voltage-difference detection.
                case 0x6C:
                    GlobalMaster.RestoreStatus();
                    // With num 0 and the checkbox off, the longer message built from the
                    // ParameterSetting, VoltageDiff, fault, Detection and normal keys is shown;
                    // with the box on, the plain success message; a nonzero num shows failure.
                    if (_rpack.num == 0)
                    {
                        if (!GlobalMaster.GetSystemConfig($"{nameof(VoltageDiff)}{nameof(VoltageDiff)}{nameof(fault)}{nameof(Detection)}").BValue)
                        {
                            GlobalMaster.MessageWindowInfo(true, "ParameterSetting", MessageBoxIcon.None, nameof(VoltageDiff), nameof(fault), nameof(Detection), "normal");
                        }
                        else
                        {
                            GlobalMaster.MessageWindowInfo(true);
                        }
                    }
                    else
                    {
                        GlobalMaster.MessageWindowInfo(false);
                    }
                    break;
                #endregion

                #region 读压差故障检测回应 - 0x6D
                // The checkbox follows byte 0, true only for 0x01, when a payload exists; the
                // message reports num either way.
                case 0x6D:
                    GlobalMaster.RestoreStatus();
                    if (_rpack.Bytes != null)
                    {
                        var dataChargeAllowed = _rpack.Bytes;
                        GlobalMaster.GetSystemConfig($"{nameof(VoltageDiff)}{nameof(VoltageDiff)}{nameof(fault)}{nameof(Detection)}").BValue = dataChargeAllowed[0] == 0x01;
                    }
                    GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    break;
                #endregion

                #region 读充放电流倍率系数回应 - 0x6F
                // Read reply for the current coefficients.
                case 0x6F:
                    GlobalMaster.RestoreStatus();
                    GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    if (_rpack.Bytes != null)
                    {
                        var dataChargeAllowed = _rpack.Bytes;
                        // Each coefficient is two bytes through ByteArray2Int times 0.01, so 120
                        // gives about 1.2; this undoes the factor of 100 applied by the write in
                        // GenSystemSettingPack.
                        GlobalMaster.GetSystemConfig($"{Zoom}{Coefficient}{ChargeCurrent}{Magnification}").SetValue = (GlobalMaster.ByteArray2Int(dataChargeAllowed[0], dataChargeAllowed[1])) * 0.01;
                        GlobalMaster.GetSystemConfig($"{Zoom}{Coefficient}{DisChargeCurrent}{Magnification}").SetValue = (GlobalMaster.ByteArray2Int(dataChargeAllowed[2], dataChargeAllowed[3])) * 0.01;
                    }
                    break;
                #endregion

                #region 读充电压终止降流回应 - 0x71
                // Read reply for the down-current gears.
                case 0x71:
                    GlobalMaster.RestoreStatus();
                    GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    if (_rpack.Bytes != null)
                    {
                        var dataChargeAllowed = _rpack.Bytes;
                        // The nine values come in section order: per gear a one-byte magnification
                        // times 0.01 and two two-byte bounds, then a two-byte calibration voltage,
                        // 22 bytes in all. A magnification byte of 50 gives 0.5.
                        int reqindex = 0;
                        ChargeTerminalVoltageDownCurrentFirstGearMagnification.SetValue = dataChargeAllowed[reqindex++] * 0.01;
                        ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesLowerBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesUpperBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentSecondGearMagnification.SetValue = dataChargeAllowed[reqindex++] * 0.01;
                        ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesLowerBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesUpperBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentThirdGearMagnification.SetValue = dataChargeAllowed[reqindex++] * 0.01;
                        ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesLowerBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesUpperBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentFourthGearMagnification.SetValue = dataChargeAllowed[reqindex++] * 0.01;
                        ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesLowerBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesUpperBound.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                        ChargeTerminalVoltageDownCurrentFifthGearFullyCalibrationSingleBatteryVoltages.SetValue = GlobalMaster.ByteArray2Int(dataChargeAllowed[reqindex++], dataChargeAllowed[reqindex++]);
                    }
                    break;
                #endregion

                #region 读BMS请求充放电电压电流回应 - 0x72
                // Four two-byte values, each times 0.1, in the order charge voltage, charge
                // current, discharge voltage, discharge current; 570 times 0.1 gives 57.
                case 0x72:
                    GlobalMaster.RestoreStatus();
                    if (_rpack.Bytes != null)
                    {
                        var dataChargeAllowed = _rpack.Bytes;
                        int pos = 0;
                        // Entries are found by Name in the collection RefreshInterfaceControls
                        // installed.
                        BmsInstance.CurrentMonitoringDataArray.FirstOrDefault(c => c.Name == RequestCHGVoltage).ReadValue = (GlobalMaster.ByteArray2Int(dataChargeAllowed[pos++], dataChargeAllowed[pos++])) * 0.1;
                        BmsInstance.CurrentMonitoringDataArray.FirstOrDefault(c => c.Name == RequestCHGCurrent).ReadValue = (GlobalMaster.ByteArray2Int(dataChargeAllowed[pos++], dataChargeAllowed[pos++])) * 0.1;
                        BmsInstance.CurrentMonitoringDataArray.FirstOrDefault(c => c.Name == RequestDSGVoltage).ReadValue = (GlobalMaster.ByteArray2Int(dataChargeAllowed[pos++], dataChargeAllowed[pos++])) * 0.1;
                        BmsInstance.CurrentMonitoringDataArray.FirstOrDefault(c => c.Name == RequestDSGCurrent).ReadValue = (GlobalMaster.ByteArray2Int(dataChargeAllowed[pos++], dataChargeAllowed[pos++])) * 0.1;
                    }
                    break;
                #endregion

                // System info.
                case 0x80:
                    #region 系统信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            // A clock type byte, 0 meaning external; an MCU status byte, 0 meaning
                            // normal; then a big-endian operating time stored as decimal text.
                            var dataInfo = _rpack.Bytes;
                            int reqindex = 0;
                            BmsInstance.MCUFreqClockType = dataInfo[reqindex++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = dataInfo[reqindex++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort bmsworktime = (ushort)((dataInfo[reqindex++] << 8) + dataInfo[reqindex++]);
                            BmsInstance.InternalMCUOperatingTime = bmsworktime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    #endregion
                    break;

                // Handled only when num is nonzero.
                case 0xFF:
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bypass = _rpack.Bytes;
                        int bypassindex = 0;
                        // A first byte of 0xE5 with more than 25 bytes is compared with the
                        // 25-byte table: a match flashes success, anything else the error flag. A
                        // first byte other than 0xE5 flashes the error flag, and 0xE5 with 25
                        // bytes or fewer shows nothing.
                        if (bypass[bypassindex++] == 0xE5)
                        {
                            if (bypass.Length > 25)
                            {
                                byte[] tran = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bypass.Take(25).SequenceEqual(tran))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                // Any other command: a nonzero num flashes the error flag and zero flashes
                // success, both after restoring status; a null payload is ignored.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
            }
        }
        #region 写压差故障检测 - 0x6C
        /// <summary>
        /// Wraps the caller's payload in a 0x6C frame for BmsInstance.SelectPack through the base
        /// class's GenCommand and records the command byte on the SendPack.
        /// </summary>
        public override dynamic C_0x6CH(dynamic data)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x6C;
            byte[] command = GenCommand(data, BmsInstance.SelectPack, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion

        #region 读压差故障检测 - 0x6D

        /// <summary>
        /// Read requests ignore their argument and send an empty payload; 0x6F, 0x71 and 0x72 below
        /// follow the same shape.
        /// </summary>
        public override dynamic C_0x6DH(dynamic data)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x6D;
            byte[] command = GenCommand(new byte[] { }, BmsInstance.SelectPack, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion 

        #region 写充放电流倍率系数 - 0x6E
        /// <summary>
        /// Carries the payload built by the current-magnification section: the charge and then the
        /// discharge coefficient times 100.
        /// </summary>
        public override dynamic C_0x6EH(dynamic data)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x6E;
            byte[] command = GenCommand(data, BmsInstance.SelectPack, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion

        #region 读充放电流倍率系数 - 0x6F
        public override dynamic C_0x6FH(dynamic data)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x6F;
            byte[] command = GenCommand(new byte[] { }, BmsInstance.SelectPack, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion

        #region 写充电压终止降流 - 0x70
        /// <summary>
        /// Builds the down-current write from the nine configs rather than from its argument.
        /// </summary>
        public override dynamic C_0x70H(dynamic data)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x70;
            // CheckParameterValue gets the eight bounds and the calibration voltage, not the
            // magnifications, and they must be in non-decreasing order; otherwise a warning is
            // shown and an empty SendPack with no command is returned.
            if (CheckParameterValue(ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesLowerBound.SetValue,
                ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesUpperBound.SetValue,
                ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesLowerBound.SetValue,
                ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesUpperBound.SetValue,
                ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesLowerBound.SetValue,
                ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesUpperBound.SetValue,
                ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesLowerBound.SetValue,
                ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesUpperBound.SetValue,
                ChargeTerminalVoltageDownCurrentFifthGearFullyCalibrationSingleBatteryVoltages.SetValue))
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterFault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Warning);
                return new SendPack();
            }
            // Payload order matches the 0x71 reply: per gear the magnification times 100 rounded
            // into one byte, so 0.5 becomes 50, then the lower and upper bounds through
            // Int2ByteArray, and last the calibration voltage.
            byte[] dataFirstGear = new byte[]{
                (byte)Math.Round(ChargeTerminalVoltageDownCurrentFirstGearMagnification.SetValue * 100),
              }.Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesLowerBound.SetValue))
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesUpperBound.SetValue))
              .Concat(new byte[]
              {
                (byte)Math.Round(ChargeTerminalVoltageDownCurrentSecondGearMagnification.SetValue * 100)
              })
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesLowerBound.SetValue))
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesUpperBound.SetValue))
              .Concat(new byte[]
              {
                (byte)Math.Round(ChargeTerminalVoltageDownCurrentThirdGearMagnification.SetValue * 100)
              })
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesLowerBound.SetValue))
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesUpperBound.SetValue))
              .Concat(new byte[]
              {
                (byte)Math.Round(ChargeTerminalVoltageDownCurrentFourthGearMagnification.SetValue * 100)
              })
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesLowerBound.SetValue))
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesUpperBound.SetValue))
              .Concat(GlobalMaster.Int2ByteArray(ChargeTerminalVoltageDownCurrentFifthGearFullyCalibrationSingleBatteryVoltages.SetValue))
              .ToArray();
            byte[] command = GenCommand(dataFirstGear, BmsInstance.SelectPack, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion

        #region 读充电压终止降流 - 0x71
        public override dynamic C_0x71H(dynamic data)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x71;
            byte[] command = GenCommand(new byte[] { }, BmsInstance.SelectPack, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion

        #region 读BMS请求充放电电压电流 - 0x72
        /// <summary>
        /// Request for the BMS's charge and discharge voltage and current; Heartbeat queues it in
        /// each polling cycle.
        /// </summary>
        public override dynamic C_0x72H(dynamic data)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x72;
            byte[] command = GenCommand(new byte[] { }, BmsInstance.SelectPack, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion
        /// <summary>
        /// 检查参数值
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private bool CheckParameterValue(params double[] values)
        {
            // Returns true when the values are not in non-decreasing order, which the caller
            // treats as invalid: 3400, 3450, 3450, 3500 gives false, while 3400, 3380 gives true
            // at the first pair. A null array counts as invalid; zero or one value gives false.
            if (values == null)
            {
                return true;
            }
            for (int i = 0; i < values.Length - 1; i++)
            {
                if (values[i] > values[i + 1])
                {
                    return true;
                }
            }
            return false;
        }

        #region 心跳命令
        /// <summary>
        /// One polling cycle. While polling, each call moves the selected pack to the next address
        /// in PACKS and wraps round; with polling control on it then starts the summary and data
        /// reads and queues 0x72. It waits up to about 1 s for TaskManager to finish, returning
        /// early when it stops; otherwise it pauses TimerDelay and may run parallel monitoring. It
        /// always returns true.
        /// </summary>
        public override object Heartbeat()
        {
            // The index check lets a shrunken PACKS list reset the index on the else path instead
            // of being read past its end.
            if (BmsInstance.IsPolling && TaskManager.currntIndex < BmsInstance.PACKS.Count)
            {
                // PACKS holds 1-based address strings while the connection view model's SelectPack
                // is 0-based. With PACKS '1' and '3', the first call selects 0 and the second 2,
                // after which currntIndex wraps to 0.
                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack = (byte)(int.Parse(BmsInstance.PACKS[TaskManager.currntIndex]) - 1);
                if (TaskManager.currntIndex == BmsInstance.PACKS.Count - 1)
                {
                    TaskManager.currntIndex = 0;
                }
                else
                {
                    TaskManager.currntIndex++;
                }
                // InitData, InitTask and the Analysed flag are set in this order, after the pack
                // switch.
                TaskManager.InitData();
                TaskManager.InitTask();
                TaskManager.Analysed = true;
            }
            else
            {
                // Without polling, the index returns to 0, so the next polling cycle starts at the
                // first address.
                TaskManager.currntIndex = 0;
            }
            if (TaskManager.PollingControl)
            {
                if (BmsInstance.ShowSummaryPage || BmsInstance.ShowBSSummaryPage)
                {
                    // Summary reads start only for Adr 1 or less and are followed by a 300 ms
                    // pause; for other addresses the summary data are reset instead.
                    if (BmsInstance.Adr <= 1)
                    {
                        TaskManager.StartGetSummaryData();
                        Thread.Sleep(300);
                    }
                    else
                    {
                        TaskManager.InitSummaryData();
                    }
                }

                TaskManager.CheckPACKNUM();
                // Assigning SelectPack to itself runs its setter again with the same value.
                BmsInstance.SelectPack = BmsInstance.SelectPack;
                TaskManager.StartGetData1();
                TaskManager.StartGetData2();
                TaskManager.StartGetData3();
                TaskManager.StartGetData4();
                //心跳命令
                if (BmsInstance.IsConnect && TaskManager.PollingControl)
                {
                    // The 0x72 request is queued 100 ms after the four data starts, and only while
                    // connected with polling control still on.
                    Thread.Sleep(100);
                    TaskManager.Transfer_Enqueue(C_0x72H(null));
                }
            }
            if (BmsInstance.IsPolling)
            {
                // Waits in 10 ms steps up to 100 times; once TaskManager.IsRun is false the method
                // returns at once, skipping the TimerDelay pause and parallel monitoring.
                int times = 100;
                while (times > 0)
                {
                    times--;
                    if (TaskManager.IsRun)
                    {
                        Thread.Sleep(10);
                    }
                    else
                    {
                        return true;
                    }

                }
            }
            // Reached when not polling, or when IsRun stayed true through all 100 checks.
            Thread.Sleep((int)TimerDelay);
            // Parallel monitoring runs only when it is enabled and the run status is RUNNING.
            if (BmsInstance.ParallerMonitoringEnable)
            {
                if (BmsInstance.IsRun == RunStatusEnum.RUNNING)
                {
                    TaskManager.ParallerMonitoring();
                }
            }
            return true;
        }
        #endregion

        #region 重写密码

        /// <summary>
        /// Sends the typed text with the cPwdChangeCheck token; this method checks nothing itself.
        /// </summary>
        private void CheckPassWorld()
        {
            Messenger.Default.Send(GlobalMaster.GetSystemConfig($"{nameof(CompensationPassword)}|{nameof(Password)}").SetStrValue, "cPwdChangeCheck");

        }
        /// <summary>
        /// Takes the text typed into the new-password box.
        /// </summary>
        private void SetNewPassWorld()
        {
            string newPassword = GlobalMaster.GetSystemConfig($"{nameof(CompensationPassword)}|{nameof(SetPwd)}").SetStrValue;
            // Accepts 6 to 15 characters other than a newline, so 'abc12' fails and 'abc123'
            // passes. An accepted password is stored through StrEncrypt.Encrypt, saved with
            // Save(false), and a success notice shown; otherwise a warning appears and nothing is
            // saved.
            if (Regex.IsMatch(newPassword, @"^.{6,15}$"))
            {
                ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
                configManager.SysConfig.cPassword = StrEncrypt.Encrypt(newPassword);
                configManager.Save(false);
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdSuccesss"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Success);
            }
            else
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdFail"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Warning);
            }
        }
        #endregion

        #region 板载记录数据
        /// <summary>
        /// 生成保存记录页面的tabel
        /// </summary>
        /// <returns></returns>
        public override ObservableCollection<HeaderBindingInfo> SelectSaveRecordTitle()
        {
            // The column order here must match the write order in FillSaveRecordData, with the
            // cell and temperature columns, then the system status, last.
            ObservableCollection<HeaderBindingInfo> headerTableInfos = new ObservableCollection<HeaderBindingInfo>
            {
                    //列名 DataGrid的BingDing属性
                    new HeaderBindingInfo("Index", "No", true),
                    new HeaderBindingInfo("DataTime", nameof(DateTime), true),
                    new HeaderBindingInfo("PackNo", "Address", true),
                    new HeaderBindingInfo("CurrentInfo", "Current", true),
                    new HeaderBindingInfo("TotalVoltage", "TotalVoltage", true),
                    new HeaderBindingInfo("RemainingCapacity", "RemainingCapacity", true),
                    new HeaderBindingInfo("FullCapacity", "FullCapacity", true),
                    new HeaderBindingInfo("SOC", "SOC(%)", false),
                    new HeaderBindingInfo("SingleMaxVoltage", "SingleMaxVoltage", true),
                    new HeaderBindingInfo("SingleMinVoltage", "SingleMinVoltage", true),
                    new HeaderBindingInfo("SingleVoltageDiff", "VoltageDifference", true),
                    new HeaderBindingInfo("WarnningMsg", "WarnningMsg", true),
                    new HeaderBindingInfo("ProtectMsg", "ProtectMsg", true),
                    new HeaderBindingInfo("ErrMsg", "ErrMsg", true),
            };
            // Final column list: the fixed columns above, then per-cell and per-temperature
            // columns from base helpers, then Status.
            return new ObservableCollection<HeaderBindingInfo>(headerTableInfos.Concat(HeaderSingleBatterData()).Concat(HeaderTemperatureData())
                .Concat(new[] { new HeaderBindingInfo("SystemStatusMsg", "Status", true) }));
        }


        /// <summary>
        /// 保存记录数据Table 的数据
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="index"></param>
        /// <param name="pack"></param>
        public override void FillSaveRecordData(DataRow dr, ref int index, SinglePackData pack)
        {
            // Writes start at whatever column index the caller passes, beginning with DataTime,
            // and each write advances index.
            dr[index++] = pack.DataTime;
            dr[index++] = pack.PackNo;
            dr[index++] = pack.Current;
            dr[index++] = pack.TotalVoltage;
            dr[index++] = pack.RemainingCapacity;
            dr[index++] = pack.FullCapacity;
            dr[index++] = pack.SOC;
            dr[index++] = pack.SingleMaxVoltage;
            dr[index++] = pack.SingleMinVoltage;
            // The difference is recomputed as max minus min, the same value the 0xA1 parser stored
            // in SingleVoltageDiff.
            dr[index++] = pack.SingleMaxVoltage - pack.SingleMinVoltage;
            dr[index++] = pack.WarnningMsg;
            dr[index++] = pack.ProtectMsg;
            dr[index++] = pack.ErrMsg;
            // Cell and temperature values go between ErrMsg and Status, as in
            // SelectSaveRecordTitle; both helpers advance index, so the Status write lands after
            // them.
            DataTableSingleBatterData(dr, ref index, pack);
            DataTableTemperatureData(dr, ref index, pack);
            dr[index++] = pack.SystemStatusMsg;
        }
        #endregion

        #region 系统参数属性
        /// <summary>
        /// Each getter looks its config up by key on every access, with no caching, so it returns
        /// whatever the settings store holds at that moment; the keys must match those built in
        /// GenSystemSettingPack.
        /// </summary>
        public SystemConfig ChargeTerminalVoltageDownCurrentFirstGearMagnification { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{FirstGear}{Magnification}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesLowerBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{FirstGear}{Maximum}{SingleBatteryVoltages}{LowerBound}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentFirstGearMaximumSingleBatteryVoltagesUpperBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{FirstGear}{Maximum}{SingleBatteryVoltages}{UpperBound}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentSecondGearMagnification { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{SecondGear}{Magnification}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesLowerBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{SecondGear}{Maximum}{SingleBatteryVoltages}{LowerBound}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentSecondGearMaximumSingleBatteryVoltagesUpperBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{SecondGear}{Maximum}{SingleBatteryVoltages}{UpperBound}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentThirdGearMagnification { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{ThirdGear}{Magnification}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesLowerBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{ThirdGear}{Maximum}{SingleBatteryVoltages}{LowerBound}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentThirdGearMaximumSingleBatteryVoltagesUpperBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{ThirdGear}{Maximum}{SingleBatteryVoltages}{UpperBound}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentFourthGearMagnification { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{FourthGear}{Magnification}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesLowerBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{FourthGear}{Maximum}{SingleBatteryVoltages}{LowerBound}"); } }
        public SystemConfig ChargeTerminalVoltageDownCurrentFourthGearMaximumSingleBatteryVoltagesUpperBound { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{FourthGear}{Maximum}{SingleBatteryVoltages}{UpperBound}"); } }
        /// <summary>
        /// This ninth key adds Fully and Calibration and has no bound suffix, matching the
        /// fifth-gear config built in GenSystemSettingPack.
        /// </summary>
        public SystemConfig ChargeTerminalVoltageDownCurrentFifthGearFullyCalibrationSingleBatteryVoltages { get { return GlobalMaster.GetSystemConfig($"{ChargeTerminalVoltageDownCurrent}{FifthGear}{Fully}{Calibration}{SingleBatteryVoltages}"); } }
        #endregion

        #region 键名
        /// <summary>
        /// The language keys joined into the setting keys and titles above. Like
        /// ChargeTerminalVoltageDownCurrent, each holds its own name: the replies build the same keys
        /// with nameof.
        /// </summary>
        public string VoltageDiff = "VoltageDiff", fault = "fault", Detection = "Detection", Enabled = "Enabled", DisEnabled = "DisEnabled",
            Zoom = "Zoom", Coefficient = "Coefficient", ChargeCurrent = "ChargeCurrent", DisChargeCurrent = "DisChargeCurrent", Magnification = "Magnification",
            Charge = "Charge", Terminal = "Terminal", Voltage = "Voltage", DownCurrent = "DownCurrent", FirstGear = "FirstGear", SecondGear = "SecondGear",
            ThirdGear = "ThirdGear", FourthGear = "FourthGear", FifthGear = "FifthGear", Maximum = "Maximum", SingleBatteryVoltages = "SingleBatteryVoltages",
            LowerBound = "LowerBound", UpperBound = "UpperBound", Fully = "Fully", Calibration = "Calibration", CompensationPassword = "CompensationPassword",
            Password = "Password", SetPwd = "SetPwd", Yes = "Yes", RequestCHGVoltage = "RequestCHGVoltage", RequestCHGCurrent = "RequestCHGCurrent",
            RequestDSGVoltage = "RequestDSGVoltage", RequestDSGCurrent = "RequestDSGCurrent";
        #endregion

        /// <summary>
        /// The task manager whose polling Heartbeat drives.
        /// </summary>
        private TaskManager TaskManager => BootStrapper.Resolve<TaskManager>();

        /// <summary>
        /// Extra pause at the end of Heartbeat. The code gives it no value, so it adds none; TaskManager
        /// pauses between polling cycles itself.
        /// </summary>
        public double TimerDelay;
    }
}
