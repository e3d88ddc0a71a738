/*
 * Implements one RS-485 battery-management protocol handler that builds settings screens, encodes
 * 0xFF anti-theft subcommands and decodes device replies into the shared BmsInstance model. UI
 * buttons in the system-setting packs run RelayCommands that queue C_0xFFH packets through
 * GlobalMaster.CheckConnect2TransferEnqueue. AnalyseData then dispatches each reply on its command
 * byte and writes monitoring data, pack states, threshold forms and system settings by fixed list
 * positions. Two pieces of state link calls across time: RandomChar is captured from a 6-byte 0xFF
 * reply and appended to later 0xE2, 0xE3, 0xEC and 0xED commands, and DefaultStatus is consumed
 * once by the first alarm reply. Most reply branches call GlobalMaster.RestoreStatus and flash
 * ShowErr or ShowSuccess from a background task.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Service;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// Derives from the V11 handler and overrides the temperature form rows, the system-setting
    /// packs, the 0xFF command encoder and the whole reply parser; anything not overridden here
    /// keeps the V11 behaviour.
    /// </summary>
    public class BS_PACE_485_BP_V12 : BS_PACE_485_BP_V11
    {
        /// <summary>
        /// Sets this variant's identifying numbers, then registers the handler on the BMS so the
        /// instance can be picked from BmsInstance.Protocols.
        /// </summary>
        public BS_PACE_485_BP_V12(Model.BMS bms) : base(bms)
        {
            ProtocolSerial = 25;
            ProtocolVersion = 18;
            CustomSerial = 0;
            // The Contains check keeps an entry that the list already holds from being added a
            // second time.
            if (!BmsInstance.Protocols.Contains(this))
                BmsInstance.Protocols.Add(this);
        }

        /// <summary>
        /// 温度行：0xDD 为 g_ChgOrvrTemp、g_DhgOrvrTemp，0xDF 为 g_CoOrvrTemp、g_DsgOrvrTemp（均为过温），0xE1 为
        /// g_EnviHighTemp，0xE7 为 g_EnviLowTemp、g_MosLowTemp；V13、V14 沿用。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Builds seven rows in a fixed order; AnalyseData later writes FormCfg2 by index (0xDD
            // fills 0 and 2, 0xDF fills 1 and 3, 0xE1 fills 4, 0xE7 fills 6 and 5), so if FormCfg2
            // is built from this list, moving a row here shifts which thresholds land in which
            // row. The two group titles reuse 0xDF with sub-indexes 1 and 2, matching the two
            // halves of the 0xDF reply.
            return TemperatureRows((Text("CELL_CHARGE_HIGH_TEMP_GUARD"), false), (GroupTitle(0xDF, 1, "OTP"), false),
                (Text("CELL_DISCHARGE_HIGH_TEMP_GUARD"), false), (GroupTitle(0xDF, 2, "DSGOT"), false), (Text("ENVIR_HIGH_TEMP_GUARD"), false),
                (Text("MOS_LOW_TEMP_GUARD"), true), (Text("ENVIR_LOW_TEMP_GUARD"), true));
        }

        /// <summary>
        /// Starts from the V11 packs, marks the Commlock and GyroscopeLock packs as admin-only,
        /// adds two gyroscope charge entries to the GyroscopeLock pack and appends a new password
        /// pack.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Every lookup below searches this list, so the base packs must already contain the
            // Commlock and GyroscopeLock titles for the extensions to find them.
            var packs = base.GenSystemSettingPack();

            var pack = new SystemSettingPack(BmsInstance);
            // The pack returned for the Commlock title is only flagged Admin; no configs are added
            // to it here.
            pack = GlobalMaster.GetSystemSettingPackExtensions(packs, GlobalMaster.GetStringResourceByKey("Commlock"));
            pack.Admin = true;
            // After this line pack refers to the GyroscopeLock pack, and cfg4 and cfg5 below are
            // added to it; that pack already sits in packs, so it needs no separate Add.
            pack = GlobalMaster.GetSystemSettingPackExtensions(packs, GlobalMaster.GetStringResourceByKey("GyroscopeLock"));
            pack.Admin = true;

            // The key string is how this entry is found again elsewhere, so it must stay unique
            // among system configs.
            var cfg4 = new SystemConfig("GyroscopeLockChargesCommlockEnable", GlobalMaster.GetStringResourceByKey("Charge", "CommlockEnable"));
            cfg4.CanRead = true;
            cfg4.ReadTitle = GlobalMaster.GetStringResourceByKey("Open");
            // 231 is 0xE7; the Read button, labelled Open, sends that subcommand with no payload
            // because C_0xFFH routes 0xE7 to its single-byte branch.
            cfg4.Read = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(231)); });
            cfg4.CanWrite = true;
            cfg4.WriteTitle = GlobalMaster.GetStringResourceByKey("Close");
            // 233 is 0xE9, also a single-byte subcommand; the Write button is relabelled Close, so
            // Read and Write act as an on/off pair rather than a read and a write.
            cfg4.Write = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(233)); });
            pack.Configs.Add(cfg4);

            // Text entry that displays the charge-enabled state; it has no Write command and is
            // filled only through the ChargeEnabledStatus property.
            var cfg5 = new SystemConfig("GyroscopeLockChargeEnabledStatus", GlobalMaster.GetStringResourceByKey("Charge", "Enabled", "Status"));
            cfg5.IsTextBox = true;
            cfg5.IsText = true;
            cfg5.CanRead = true;
            // 232 is 0xE8; the device's 0xFF reply with first byte 0xE8 is decoded in AnalyseData
            // and written back into this entry through ChargeEnabledStatus.
            cfg5.Read = new RelayCommand(() => { GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(232)); });
            pack.Configs.Add(cfg5);

            // 密码设置
            var packPwd = new SystemSettingPack { Title = GlobalMaster.GetStringResourceByKey("Password") };
            // Redirects pack to the new password pack so the next Configs.Add calls go there
            // instead of into the GyroscopeLock pack.
            pack = packPwd;

            // CheckPassWorld reads this entry back by the exact key "Password|Password", so
            // renaming the key here breaks the lookup.
            var pwdCfg = new SystemConfig("Password|Password", GlobalMaster.GetStringResourceByKey("Password"));
            pwdCfg.IsText = true;
            pwdCfg.IsTextBox = true;
            pwdCfg.CanRead = true;
            pwdCfg.ReadTitle = GlobalMaster.GetStringResourceByKey("Yes");
            // The Read button, labelled Yes, acts as a submit button that checks the typed text
            // against the stored admin password.
            pwdCfg.Read = new RelayCommand(CheckPassWorld);
            pack.Configs.Add(pwdCfg);
            // Second entry in the same pack; SetNewPassWorld looks it up by the key
            // "Password|SetPwd".
            pwdCfg = new SystemConfig("Password|SetPwd", GlobalMaster.GetStringResourceByKey("SetPwd"));
            pwdCfg.IsText = true;
            pwdCfg.IsTextBox = true;
            pwdCfg.CanRead = true;
            pwdCfg.ReadTitle = GlobalMaster.GetStringResourceByKey("Yes");
            // Submitting this entry stores a new admin password, but only when the current role is
            // already Administrator.
            pwdCfg.Read = new RelayCommand(SetNewPassWorld);
            pack.Configs.Add(pwdCfg);
            // Only the password pack is new to the list; the gyroscope configs were attached to a
            // pack that packs already held.
            packs.Add(pack);
            return packs;
        }

        /// <summary>
        /// Reads the text typed into the SetPwd entry and, if its length passes the pattern and the
        /// user is an administrator, stores its encrypted form and saves the configuration file.
        /// </summary>
        private void SetNewPassWorld()
        {
            var value = GlobalMaster.GetSystemConfig("Password|SetPwd").SetStrValue;
            // The pattern accepts 6 to 15 characters of any kind except a line break; "abc12"
            // fails with 5 characters and "abc123" passes. Regex.IsMatch throws
            // ArgumentNullException if SetStrValue is null.
            var match = Regex.IsMatch(value, "^.{6,15}$");
            if (match)
            {
                ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
                // A valid length from a non-administrator falls through with nothing saved and no
                // notice shown; only a length failure gets the warning below.
                if (BmsInstance.CurrentRole == RoleEnum.Administrator)
                {
                    // Only the encrypted text is kept; CheckPassWorld compares by encrypting its
                    // input again, so it relies on StrEncrypt.Encrypt giving the same output for
                    // the same input.
                    cfg.SysConfig.APassword = StrEncrypt.Encrypt(value);
                    cfg.Save();
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdSuccesss"),
                        ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Success);
                }
            }
            else
            {
                // Shown for any length outside 6 to 15, whatever the current role.
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdFail"),
                    ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Switches the BMS role by comparing the encrypted typed password with the stored
        /// APassword: a match grants Administrator and a mismatch drops the role to User.
        /// </summary>
        private void CheckPassWorld()
        {
            // Takes the text from the entry created under the key "Password|Password" in
            // GenSystemSettingPack.
            var value = GlobalMaster.GetSystemConfig("Password|Password").SetStrValue;
            ConfigManager cfg = BootStrapper.Resolve<ConfigManager>();
            // Compares encrypted forms, so the plain password is never read back from the
            // configuration.
            if (StrEncrypt.Encrypt(value) == cfg.SysConfig.APassword)
            {
                // Role changes on the shared BmsInstance, so every screen that checks CurrentRole
                // sees the new level at once.
                BmsInstance.CurrentRole = RoleEnum.Administrator;
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SwitchPermissionSuccessful"),
                    ResourceManager.Current.GetStringResourceByKey("PwdForm"), 3, MessageBoxIcon.Success);
            }
            else
            {
                // A wrong password demotes even an administrator to User and shows no notice.
                BmsInstance.CurrentRole = RoleEnum.User;
            }
        }

        /// <summary>
        /// 电池组充电启用状态
        /// </summary>
        public string ChargeEnabledStatus
        {
            // Backed by the config registered as "GyroscopeLockChargeEnabledStatus" in
            // GenSystemSettingPack; the getter and setter reach that entry again on each call and
            // keep no copy of their own.
            get => GlobalMaster.GetSystemConfig("GyroscopeLockChargeEnabledStatus").SetStrValue;
            set => GlobalMaster.GetSystemConfig("GyroscopeLockChargeEnabledStatus").SetStrValue = value;
        }

        /// <summary>
        /// Encodes one 0xFF subcommand: the first payload byte is the subcommand taken from data,
        /// and some subcommands append extra bytes before GenCommand frames the packet for the
        /// current BMS address.
        /// </summary>
        public override object C_0xFFH(dynamic data)
        {
            // The caller receives this packet with both the framed command and the command byte
            // 0xFF set.
            SendPack packet = new SendPack();
            byte cmd = 0xFF;
            byte[] cmds = new byte[1];
            // data is dynamic and is cast to byte, so an integer such as 231 becomes 0xE7 and
            // values above 255 are truncated to their low byte under default unchecked arithmetic.
            switch ((byte)data)
            {
                //设置陀螺仪防盗阈值0xFFH/0xE2H
                case var cmdEven when cmdEven == 0xE2 || cmdEven == 0xE3:
                    // 0xE2 and 0xE3 send the subcommand followed by the RandomChar bytes, which
                    // are captured from an earlier 6-byte 0xFF reply, so that reply has to arrive
                    // before these commands carry the expected bytes.
                    cmds[0] = (byte)data;
                    cmds = cmds.Concat(RandomChar).ToArray();
                    break;
                // 0xE4 appends one byte of GyroscopeAntiTheftThreshold; values above 255 keep only
                // their low byte after the cast.
                case 0xE4://陀螺仪参数阈值开关
                    cmds[0] = (byte)data;
                    cmds = cmds.Concat(new byte[] { (byte)GyroscopeAntiTheftThreshold }).ToArray();
                    break;

                // 0xEC and 0xED follow the same rule as 0xE2 and 0xE3 and append the stored
                // RandomChar bytes.
                case var cmdEven when cmdEven == 0xEC || cmdEven == 0xED:
                    cmds[0] = (byte)data;
                    cmds = cmds.Concat(RandomChar).ToArray();
                    break;
                case 0xEE:
                    cmds[0] = (byte)data;
                    // 0xEE appends CommunicationAntiTheftThreshold converted by Int2ByteArray; the
                    // 0xEF reply in AnalyseData reads this threshold back as a big-endian two-byte
                    // value.
                    cmds = cmds.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray();
                    break;
                // The listed subcommands and any unlisted value produce a one-byte payload holding
                // only the subcommand.
                case 0xE0:
                case 0xE1:
                case 0xE5:
                case 0xE7:
                case 0xE8:
                case 0xE9:
                case 0xEA:
                case 0xEB:
                case 0xEF:
                default:
                    cmds[0] = (byte)data;
                    break;
            }
            // Frames the payload with the BMS address and command byte 0xFF; the reply to this
            // packet reaches AnalyseData under command 0xFF.
            var command = GenCommand(cmds, BmsInstance.Adr, cmd);
            packet.Command = command;
            packet.Cmd = cmd;
            return packet;
        }

        // 解析数据
        public override void AnalyseData(RecivePack _rpack)
        {
            // Every branch keys off the reply's command byte; replies with a null Bytes payload
            // are ignored by every branch except 0xA1, which also stops board-record reading.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // The version string needs at least 20 bytes; a shorter payload is ignored and
                // RestoreStatus is not called. All bytes are read as ASCII with NUL and space
                // characters removed.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Only the first byte is used, as the pack count given to InitPACKS; an empty
                // payload is ignored.
                case 0x90:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length != 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Real-time analog data for the selected pack; it is checked for plausibility
                // before any monitoring value is overwritten, so a bad frame leaves the previous
                // values on screen.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // 解析包的模拟量数据
                        var result = NowPackAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (result != null && result.packs[0] != null)
                        {
                            // The summed cell voltages must fall within 80% to 120% of the
                            // reported pack voltage; with 16 cells at 3300 the sum is 52800, and a
                            // pack voltage of 53000 gives a window of 42400 to 63600, so the frame
                            // is kept.
                            double single_v = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;

                            foreach (double u in result.packs[0].SingleBatteryVoltages)
                            {
                                single_v += u;
                            }
                            if (single_v < result.packs[0].PackAllVoltage * 0.8 || single_v > result.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                // errIndex counts discarded replies in TaskManager; each rejection
                                // path here adds one and returns without calling RestoreStatus.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // Rejects frames whose declared cell count is longer than the voltage
                            // array, or whose declared temperature count is positive but the
                            // temperature list is missing or shorter.
                            if (result.packs[0].BatteryNum > result.packs[0].SingleBatteryVoltages.Length
                                || (result.packs[0].TemperatureNum > 0 && (result.packs[0].Temperatures == null || result.packs[0].TemperatureNum > result.packs[0].Temperatures.Count())))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // SelectPack is one-based, hence the minus one. Voltages are divided
                            // by 1000 and currents by 100, so 52300 becomes 52.3 and -1250 becomes
                            // -12.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = result.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = result.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = result.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = result.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = result.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = result.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = result.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scales as the pack
                            // voltage and current.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = result.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = result.packs[0].IndependentCurrent / 100.0;
                            if (result.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt on the UI thread through the
                                // dispatcher, while the max and min values below are computed
                                // straight away on the calling thread.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags from the previous list are kept per
                                    // position because they come from the separate 0x44 reply, and
                                    // rebuilding the list would otherwise clear them until the
                                    // next 0x44.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // 先保存原来的报警类型和均衡状态
                                        var oldAlarms = new ObservableCollection<AlarmEnum>();
                                        var oldBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                            oldBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // 根据上面保存的数据重新生成一组数据
                                        for (var i = 0; i < result.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // not larger than the old one; with 16 old cells and
                                            // 15 new each cell keeps its flag, but with 16 old and
                                            // 20 new every cell starts with no alarm and not
                                            // balanced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, result.packs[0].SingleBatteryVoltages[i], result.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0, result.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < result.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, result.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }

                                });
                                // Max, Min and IndexOf run over the whole voltage array, not just
                                // its first BatteryNum entries; IndexOf returns the first match,
                                // so ties report the lowest position.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = result.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = result.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(result.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(result.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // For voltages 3300, 3350 and 3280 the max is 3350 at position 2,
                                // the min is 3280 at position 3 and the difference is 70.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            if (result.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures are rebuilt on the UI thread like the cells, with
                                // earlier alarms kept by position.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // 先保存原来的报警类型
                                        var oldAlarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // 根据上面保存的数据重新生成一组数据
                                        for (var i = 0; i < result.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are labelled MOS and
                                            // environment and the others are numbered; with six
                                            // sensors, positions 0 to 3 become headers 1 to 4,
                                            // position 4 is MOS and position 5 is environment.
                                            if (i < result.packs[0].TemperatureNum - 2)
                                            {
                                                // The raw value minus 2730, times 0.1, rounded to
                                                // one decimal gives the display value: 2980 gives
                                                // 25.0 and 2680 gives -5.0. An old alarm is reused
                                                // whenever its position exists in the old list,
                                                // unlike the cell rule that compares the counts.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                            else if (i == result.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                            else if (i == result.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill, when no temperature rows exist yet: the same
                                        // labels and conversion are used, with no alarm state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < result.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < result.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == result.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == result.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((result.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }

                                });

                            }
                            // Points the displayed pack at the entry just updated; the UI-thread
                            // rebuilds queued above may still be pending when this runs.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when NowPackAnalog returns null or holds no first pack.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                    }
                    break;
                // Alarm and status reply for the selected pack; the whole decode is wrapped so any
                // exception is logged and counted instead of escaping.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms result = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (result == null || result.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // The pack-voltage alarm is stored on the BMS itself rather than on
                            // the per-pack monitoring entry.
                            BmsInstance.VAlarm = result.packs[0].PACKAllVoltage;
                            //获取单体均衡状态
                            var balances = BalancedStatus2Array(new byte[] { result.packs[0].EqualisationStates1, result.packs[0].EqualisationStates2 });
                            // Per-cell alarms are applied only when the cell list built from 0x42
                            // has exactly as many entries as the alarm array, so a 0x44 reply
                            // handled before the first 0x42 rebuild updates no cells.
                            if (result.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == result.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < result.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = result.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                }
                            }
                            // Temperature alarms follow the same count-match rule against the
                            // temperature rows built from 0x42.
                            if (result.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == result.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < result.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = result.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Bit 0x80 of the second protection byte is the full-charge flag.
                            BmsInstance.PackStates.FullyCharge = (result.packs[0].ProtectStates2 & 0x80) == 0x80;
                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin and 0x01 Limit.
                            BmsInstance.PackStates.UpdateChargeMOSState((result.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((result.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((result.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (result.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (result.packs[0].InstructionsStates & 0x01) == 0x01;

                            // ControlStates bit 0x40 drives the passive limit-current flag.
                            BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((result.packs[0].ControlStates & 0x40) == 0x40);
                            // Charge and discharge direction come from the sign of the current
                            // stored by the last 0x42 reply, not from this frame; a current of
                            // exactly zero sets neither.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm and limit bits are inverted, so a set bit means
                            // disabled; ControlStates 0x21 gives LED alarm off, limit on and beep
                            // on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((result.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((result.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((result.packs[0].ControlStates & 0x01) == 0x01);
                            // The fault, protection and warning texts are stored per pack and then
                            // mirrored into the Current fields for the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(result.packs[0].ErrStates, result.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(result.packs[0].ProtectStates1, result.packs[0].ProtectStates2, result.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(result.packs[0].AlarmStates1, result.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // 获取开机状态，只在开机时获取一次默认状态
                            if (DefaultStatus)
                            {
                                // Bit 0x08 of ControlStates, inverted, seeds the config
                                // "0x99_0809"; clearing DefaultStatus afterwards means later
                                // replies never overwrite a value the user has changed.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((result.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The software version is at most the first 20 bytes as ASCII, with NUL and spaces
                // stripped.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hard = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = hard;
                    }
                    break;
                // Splits an info reply into a BMS part, the first 20 characters, and an optional
                // pack part made of any characters after them.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The length used is InfoLen halved, capped by the bytes actually
                        // received; with InfoLen 80 and 40 bytes it is 40, giving 20 BMS
                        // characters and 20 pack characters.
                        var infoLength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        var bmsInfoBytes = new byte[20];
                        //协议扩展页码
                        var hasPackInfo = false;
                        var packInfoLength = Math.Max(infoLength - 20, 0);
                        var packInfoBytes = new byte[packInfoLength];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (var i = 0; i < infoLength; i++)
                        {
                            // Each pass decodes the whole payload as ASCII and takes one
                            // character; ASCII decoding yields one character per byte, so position
                            // i always exists.
                            if (i <= 19)
                            {
                                var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                            }

                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += character;
                                }
                            }
                        }

                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when more than 20 characters arrived;
                        // otherwise the previous pack text stays.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // One stored board record per reply; an empty payload signals the end and clears
                // IsReadBoardRecords, as does a null payload or any decode error below.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            string str = string.Empty;
                            // The first six bytes are year offset from 2000, month, day, hour,
                            // minute and second, joined without zero padding, unlike the padded
                            // 0xB1 time.
                            str += bytes[index++] + 2000;
                            str += "-";
                            str += bytes[index++];
                            str += "-";
                            str += bytes[index++];
                            str += " ";
                            str += bytes[index++];
                            str += ":";
                            str += bytes[index++];
                            str += ":";
                            str += bytes[index++];
                            data.DataTime = str;
                            // Record numbers are one-based and follow the count of records already
                            // collected.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte precedes the cell voltages, each stored as a big-endian
                            // two-byte value.
                            int singleNum = bytes[index++];
                            for (int i = 0; i < singleNum; i++)
                            {
                                data.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
                            }
                            int temperatureNum = bytes[index++];
                            for (int i = 0; i < temperatureNum; i++)
                            {
                                // Temperatures use the same offset as the live data: raw minus
                                // 2730, divided by 10, so 2980 gives 25.0.
                                double v = (((ushort)((bytes[index++] << 8) + bytes[index++])) - 2730) / 10.0;
                                data.Temperatures.Add(v);
                            }
                            // Current is signed and divided by 100, total voltage divided by 1000,
                            // and both capacities are multiplied by 10.
                            data.Current = ((short)((bytes[index++] << 8) + bytes[index++])) / 100.0;
                            data.TotalVoltage = ((ushort)((bytes[index++] << 8) + bytes[index++])) / 1000.0;
                            data.RemainingCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                            data.FullCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                            // SOC is remaining over full capacity times 100, rounded to a whole
                            // number and clamped to 0 to 100.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            data.SOC = soc;
                            // Five status bytes follow; the MOS byte is read only if one more byte
                            // remains and is 0 otherwise.
                            byte modelR1 = bytes[index++];
                            byte modelR2 = bytes[index++];
                            byte errorInfo = bytes[index++];
                            byte alertInfo = bytes[index++];
                            byte calibrationInfo = bytes[index++];
                            byte mosInfo = 0;
                            // Any record shorter than its counts require throws
                            // IndexOutOfRangeException, which the catch below treats as the end of
                            // reading.
                            if (bytes.Count() >= index + 1)
                            {
                                mosInfo = bytes[index++];
                            }
                            // Max and Min on an empty voltage list throw
                            // InvalidOperationException, so a record with zero cells also ends
                            // reading through the catch.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(errorInfo, 0);
                            data.ProtectMsg = GetProtectStr(modelR1, modelR2, mosInfo);
                            data.WarnningMsg = GetAlarmStr(alertInfo, calibrationInfo);
                            // Asks the view to create board-table columns for these cell and
                            // temperature counts; the flag is not set here, so the message is sent
                            // again for every record until something else sets it.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread and followed by a message
                            // asking the view to scroll to the last row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send((object)new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // The BMS clock reply; six bytes give year offset from 2000 and the remaining
                // fields as two-digit, zero-padded numbers.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        var time = string.Empty;
                        time += bytes[0] + 2000;
                        time += "-";
                        time += bytes[1].ToString("D2");
                        time += "-";
                        time += bytes[2].ToString("D2");
                        time += " ";
                        time += bytes[3].ToString("D2");
                        time += ":";
                        time += bytes[4].ToString("D2");
                        time += ":";
                        time += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // The success flag is shown for one second on a background task so the
                        // parsing thread is not blocked.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Parameter pages come in write-acknowledge and read-reply pairs with a step shown
                // in ReadStatu: D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7,
                // AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14, and E6/E7
                // finish by clearing ReadStatu.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num stops the executing indicator and flashes the error flag
                        // for two seconds; the step text is still updated, and read replies below
                        // still decode their bytes.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Needs at least 8 bytes: an enable byte, three big-endian thresholds and a delay
                // byte; this branch has no try, so a shorter payload throws out of AnalyseData.
                case 0xD1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        ushort g_Cov_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Thresholds are divided by 1000 and shown with three decimals, so 3650
                        // becomes "3.650".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(g_Cov_Warn / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(g_Cov_Prot / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(g_Cov_Rls / 1000.0, 3).ToString("F3"));
                        byte g_Cov_Delay = bytes[index++];
                        // The delay byte is multiplied by 100, so 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((g_Cov_Delay * 100).ToString());
                    }
                    break;
                case 0xD2:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Same 8-byte layout and scaling as 0xD1, written into FormCfg1 row 1.
                case 0xD3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        ushort g_Cov_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(g_Cov_Warn / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(g_Cov_Prot / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(g_Cov_Rls / 1000.0, 3).ToString("F3"));
                        byte g_Cov_Delay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((g_Cov_Delay * 100).ToString());
                    }
                    break;
                case 0xD4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Same layout and scaling as 0xD1, written into FormCfg1 row 2.
                case 0xD5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        ushort g_Cov_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(g_Cov_Warn / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(g_Cov_Prot / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(g_Cov_Rls / 1000.0, 3).ToString("F3"));
                        byte g_Cov_Delay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((g_Cov_Delay * 100).ToString());
                    }
                    break;
                case 0xD6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Same layout and scaling as 0xD1, written into FormCfg1 row 3.
                case 0xD7:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        ushort g_Cov_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(g_Cov_Warn / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(g_Cov_Prot / 1000.0, 3).ToString("F3"));
                        ushort g_Cov_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(g_Cov_Rls / 1000.0, 3).ToString("F3"));
                        byte g_Cov_Delay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((g_Cov_Delay * 100).ToString());
                    }
                    break;
                case 0xD8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Enable byte, two big-endian values passed through unscaled and a delay byte
                // times 100, written into BmsCfgs[0].
                case 0xD9:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        ushort g_UnderVolt_FireWarnVacl = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(g_UnderVolt_FireWarnVacl);
                        ushort g_UnderVolt_FireReleaseVacl = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(g_UnderVolt_FireReleaseVacl);
                        byte g_ChargeVolt_FireDelayCnt = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(g_ChargeVolt_FireDelayCnt * 100);
                    }
                    break;
                case 0xDA:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Same shape as 0xD9 but the two values are read as signed and stored as absolute
                // values, so bytes 0xFF 0x38 read as -200 and are stored as 200.
                case 0xDB:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        short g_OverTempShg_FireWarnVacl = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(g_OverTempShg_FireWarnVacl));
                        short g_OverTempShg_FireRelVacl = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(g_OverTempShg_FireRelVacl));
                        byte g_OverTempShg_FireDelay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(g_OverTempShg_FireDelay * 100);
                    }
                    break;
                case 0xDC:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Needs 13 bytes: one enable byte shared by FormCfg2 rows 0 and 2, then three
                // thresholds for each of those rows.
                case 0xDD:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        ushort g_ChgOrvrTemp_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Raw divided by 10, rounded to two decimals, minus 273.0, formatted with
                        // two decimals: 3231 gives 323.1 minus 273 = "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((g_ChgOrvrTemp_Warn / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_ChgOrvrTemp_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((g_ChgOrvrTemp_Prot / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_ChgOrvrTemp_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((g_ChgOrvrTemp_Rls / 10.0), 2) - 273.0).ToString("F2"));
                        // Row 2 has no enable byte of its own and copies row 0's enable state.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort g_DhgOrvrTemp_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((g_DhgOrvrTemp_Warn / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_DhgOrvrTemp_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((g_DhgOrvrTemp_Prot / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_DhgOrvrTemp_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((g_DhgOrvrTemp_Rls / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xDE:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Same 13-byte layout and conversion as 0xDD, filling FormCfg2 row 1 and, with the
                // shared enable, row 3.
                case 0xDF:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        ushort g_CoOrvrTemp_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((g_CoOrvrTemp_Warn / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_CoOrvrTemp_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((g_CoOrvrTemp_Prot / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_CoOrvrTemp_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((g_CoOrvrTemp_Rls / 10.0), 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort g_DsgOrvrTemp_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((g_DsgOrvrTemp_Warn / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_DsgOrvrTemp_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((g_DsgOrvrTemp_Prot / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_DsgOrvrTemp_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((g_DsgOrvrTemp_Rls / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xE2:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // A signed big-endian value stored as its absolute value, then a delay byte
                // multiplied by 25, so 8 becomes 200.
                case 0xE3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        short g_ChgOverCur_Warn = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(g_ChgOverCur_Warn));
                        byte g_ChgOverCur_Delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(g_ChgOverCur_Delay * 25);
                    }
                    break;
                case 0xE4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // A single delay byte multiplied by 25, written into BmsCfgs[2] entry 5.
                case 0xE5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        byte g_ChgOverCur_Delay2 = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(g_ChgOverCur_Delay2 * 25);
                    }
                    break;
                case 0xA8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Two big-endian values: the first is divided by 1000 and the second stored as is,
                // in BmsCfgs[3] entries 2 and 3.
                case 0xA0:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        ushort pTaper = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(pTaper / 1000.0);
                        ushort pTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(pTime);
                    }
                    break;
                case 0xB5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Two big-endian values for BmsCfgs[3] entries 0 and 1; only the first is divided
                // by 1000.
                case 0xB6:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        ushort minV = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((minV / 1000.0));
                        ushort deltaV = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(deltaV);
                    }
                    break;
                case 0xAE:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Needs 5 bytes: a value divided by 1000, an unscaled two-byte value and a single
                // strategy byte, all written into BmsCfgs[1].
                case 0xAF:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        ushort volt = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((volt / 1000.0));
                        ushort time = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(time);
                        byte strategy = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(strategy);
                    }
                    break;
                case 0xE0:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Same enable-plus-three-thresholds layout and conversion as 0xDD, for FormCfg2
                // row 4 only.
                case 0xE1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        ushort g_EnviHighTemp_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((g_EnviHighTemp_Warn / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_EnviHighTemp_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((g_EnviHighTemp_Prot / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_EnviHighTemp_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((g_EnviHighTemp_Rls / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Final write acknowledge: the executing indicator is cleared whatever num is, and
                // the step text is emptied.
                case 0xE6:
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
                    }
                    break;
                // Final read reply; also clears the executing indicator and step text before
                // decoding.
                case 0xE7:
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // The enable byte and first three thresholds fill row 6 and the next three
                        // fill row 5, which copies row 6's enable state; needs 13 bytes.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        ushort g_EnviLowTemp_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((g_EnviLowTemp_Warn / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_EnviLowTemp_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((g_EnviLowTemp_Prot / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_EnviLowTemp_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((g_EnviLowTemp_Rls / 10.0), 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort g_MosLowTemp_Warn = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((g_MosLowTemp_Warn / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_MosLowTemp_Prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((g_MosLowTemp_Prot / 10.0), 2) - 273.0).ToString("F2"));
                        ushort g_MosLowTemp_Rls = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((g_MosLowTemp_Rls / 10.0), 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Three big-endian capacities, each multiplied by 10 into SystemCfgs[5] entries 0
                // to 2; no num check, so success is always flashed.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        ushort RatingCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = RatingCapacity * 10;
                        ushort WarrantyCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = WarrantyCapacity * 10;
                        ushort SetCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = SetCapacity * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A single big-endian value stored unscaled in SystemCfgs[3] entry 0.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        ushort SuspendCurrent = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = SuspendCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Needs 30 bytes: four dotted bytes, six hex bytes joined by colons, three more
                // groups of four dotted bytes, a big-endian port, four dotted bytes and a second
                // port; a shorter payload throws out of AnalyseData.
                case 0xF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        string ipv4 = bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ipv4;
                        string mask = bytes[index++].ToString("X2") + ":" + bytes[index++].ToString("X2") + ":" + bytes[index++].ToString("X2") + ":" + bytes[index++].ToString("X2") + ":" + bytes[index++].ToString("X2") + ":" + bytes[index++].ToString("X2");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mask;
                        string gateway = bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = gateway;
                        string mac = bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = mac;
                        string udp = bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString();
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = udp;
                        var tcp = ((ushort)((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = tcp.ToString();
                        string cyIp = bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString() + "." + bytes[index++].ToString();
                        // The last address and port go into a different settings pack,
                        // SystemCfgs[9], instead of SystemCfgs[8].
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = cyIp;
                        var cyPort = ((ushort)((bytes[index++] << 8) + bytes[index++]));
                        BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = cyPort.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Replies to C_0xFFH subcommands; the result window is told whether num was zero,
                // and the payload is decoded only on success with at least one byte.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            switch (bytes[0])
                            {
                                // Threshold byte, then enable and protected flags; a flag reads
                                // "Enable" only when its byte is exactly 0x01, and any other value
                                // reads "Disable".
                                case 0xE5://获取陀螺仪参数
                                    GyroscopeAntiTheftThreshold = bytes[1];
                                    GyroscopeAntiTheftEnableState = bytes[2] == 0x01 ? "Enable" : "Disable";
                                    GyroscopeAntiTheftProtectedState = bytes[3] == 0x01 ? "Enable" : "Disable";
                                    break;
                                case 0xE8://陀螺仪防盗充电启用开关
                                    // Answers the 0xE8 read sent by the charge-enabled status
                                    // entry; the text is written into that entry through
                                    // ChargeEnabledStatus.
                                    ChargeEnabledStatus = bytes[1] == 0x01 ? "Enable" : "Disable";
                                    break;
                                case 0xEF://获取通讯防盗状态
                                    // Big-endian two-byte threshold followed by enable and
                                    // protected flags, needing 5 bytes.
                                    CommunicationAntiTheftThreshold = (bytes[1] << 8) + bytes[2];
                                    CommunicationAntiTheftEnableState = bytes[3] == 0x01 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = bytes[4] == 0x01 ? "Enable" : "Disable";
                                    break;
                                default:
                                    // Any other 6-byte success payload is passed to
                                    // GlobalMaster.Jiami and the result kept as RandomChar, which
                                    // C_0xFFH appends to later 0xE2, 0xE3, 0xEC and 0xED commands.
                                    if (bytes.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(bytes).ToArray();
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                // Command bytes not listed above flash an error for two seconds when num is
                // nonzero, or success for one second otherwise; a null payload produces no
                // feedback and RestoreStatus is not called.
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
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }
    }
}
