/*
 * Extends the V10 protocol handler for a BMS: it registers itself with the BMS, chooses which
 * monitoring fields and pages are shown, adds communication-lock and password setting packs,
 * builds 0xFF sub-command frames, and decodes replies into the shared BMS model. Setting buttons
 * build frames with C_0xFFH and queue them through GlobalMaster.CheckConnect2TransferEnqueue.
 * Replies come back through AnalyseData, which dispatches on the reply command byte. RandomChar
 * carries state from a 6-byte 0xFF reply into later 0xEC and 0xED frames, and named system configs
 * are read and written by both the pages and the parser. A 0x42 reply must build the
 * single-battery and temperature lists before a 0x44 reply can attach per-item alarms to them.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using System.Threading;
using System.Text.RegularExpressions;
using System.Text;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// V11协议类
    /// </summary>
    public class BS_PACE_232_BP_ZENRILIO30628_V11 : BS_PACE_232_BP_ZENRILIO30628_V10
    {
        /// <summary>
        /// 随机字符串
        /// </summary>
        private byte[] RandomChar { get; set; } = new byte[] { };

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="bms"></param>
        public BS_PACE_232_BP_ZENRILIO30628_V11(BMS bms) : base(bms)
        {
            // These three values are assigned after the V10 base constructor has run, so they
            // replace whatever the base set; ProtocolVersion 17 is 0x11 in hex.
            ProtocolSerial = 43;
            ProtocolVersion = 17;
            CustomSerial = 0;

            // The constructor adds its own instance to the BMS protocol list, and the Contains
            // guard stops a second Add when the list already holds an equal entry.
            if (!BmsInstance.Protocols.Contains(this))
            {
                // Registration happens during construction, so creating an instance is enough to
                // make it appear in BmsInstance.Protocols.
                BmsInstance.Protocols.Add(this);
            }
        }

        /// <summary>
        /// 初始化监控界面数据
        /// </summary>
        public override void InitMonitoringData()
        {
            // Base initialisation runs first, so every flag assigned below overrides the V10 value
            // rather than being overwritten by it.
            base.InitMonitoringData();
            // The address is fixed at 1 here, and C_0xFFH passes BmsInstance.Adr into GenCommand,
            // so every frame this class builds is addressed to 1 unless Adr is changed later.
            BmsInstance.Is232Link = true;
            BmsInstance.Adr = 1;
            BmsInstance.IsTN = false;

            // Turns off the special-history, LED-test, record-reason and both summary views, and
            // hides the load-current field, for this protocol.
            BmsInstance.ShowSpecialHistory = false;
            BmsInstance.ShowLEDTest = false;
            BmsInstance.ShowRecordReason = false;
            BmsInstance.ShowSummaryPage = false;
            BmsInstance.ShowBSSummaryPage = false;
            BmsInstance.LoadCurrent_Enable = false;


            // The fields enabled here are exactly those the 0x42 branch of AnalyseData writes:
            // total and independent voltage and current, SOH, SOC, cycles, remaining and full
            // capacity. The totals that this AnalyseData override never writes (total capacity,
            // estimated time, summed capacities, system lock, kWh and Ah) stay disabled.
            BmsInstance.AllVoltage_Enable = true;
            BmsInstance.TotalCapacity_Enable = false;
            BmsInstance.EstimatedTime_Enable = false;
            BmsInstance.SelectCurrent_Enable = true;
            BmsInstance.SelectSOH_Enable = true;
            BmsInstance.SelectSOC_Enable = true;
            BmsInstance.Cycles_Enable = true;
            BmsInstance.RemainingCapacity_Enable = true;
            BmsInstance.FullCapacity_Enable = true;
            BmsInstance.IndependentVoltage_Enable = true;
            BmsInstance.IndependentCurrent_Enable = true;
            BmsInstance.AllRemainCapacity_Enable = false;
            BmsInstance.AllFullCapacity_Enable = false;
            BmsInstance.SystemLock_Enable = false;
            BmsInstance.TotalKWH_Enable = false;
            BmsInstance.TotalAH_Enable = false;

            // Enables the page switcher and the export, history, time, parallel, parameter-setting
            // and system-setting pages, while the internal version display stays hidden.
            BmsInstance.SwitchPage = true;
            BmsInstance.ShowExportPage = true;
            BmsInstance.ShowHistoryPage = true;
            BmsInstance.ShowTimeSetting = true;
            BmsInstance.ShowParallerPage = true;
            BmsInstance.ShowParaSettingPage = true;
            BmsInstance.ShowSysSettingPage = true;
            BmsInstance.ShowInternalVersion = false;

            // The enabled pack-state indicators include every state the 0x44 branch updates: AC
            // input, charge and discharge MOS, fully charged, heater, limit, charge and discharge
            // direction, the LED alarm, beep and limit switches and the no-input-source alarm.
            BmsInstance.PackStates.ShowACin = true;
            BmsInstance.PackStates.ShowChargeMOSState = true;
            BmsInstance.PackStates.ShowSoldershts = false;
            BmsInstance.PackStates.ShowDisChargeMOSState = true;
            BmsInstance.PackStates.ShowfullyCharge = true;
            BmsInstance.PackStates.Showheater = true;
            BmsInstance.PackStates.ShowLimit = true;
            BmsInstance.PackStates.ShowStaticBalance = false;
            BmsInstance.PackStates.ShownomalChargeCurrent = true;
            BmsInstance.PackStates.ShownomalDisChargeCurrent = true;
            BmsInstance.PackStates.ShowCommCHG = false;
            BmsInstance.PackStates.ShowVolDiffCHG = false;
            BmsInstance.PackStates.ShowCommLock = false;
            BmsInstance.PackStates.ShowWeakCurrent = false;
            BmsInstance.PackStates.ShowFireEx = false;
            BmsInstance.PackStates.ShowheaterSwitch = false;
            BmsInstance.PackStates.ShowLEDAlarmSwitch = true;
            BmsInstance.PackStates.ShowBeepAlarmSwitch = true;
            BmsInstance.PackStates.ShowLimitSwitch = true;
            BmsInstance.PackStates.ShowForcedSleep = true;
            BmsInstance.PackStates.ShowNoInputSourceAlarm = true;

            // Mode starts at -1, the same value the 0xEB branch writes when a protocol-option
            // reply is not exactly three bytes long, so -1 marks that no valid option has been
            // read.
            BmsInstance.ShowSignalTest = false;
            BmsInstance.ShowAlarmRec = false;
            BmsInstance.OnlyshowAlarmRec = false;
            BmsInstance.OnlyshowVTAlarmRec = false;
            BmsInstance.ShowProtocolSetting = false;
            BmsInstance.ProtocolSetting.Mode = -1;
        }

        /// <summary>
        /// 生成系统设置包
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts from the V10 packs and appends three more in order: the communication-lock
            // switch pack, the password pack and the pack returned by CommlockPage.
            var retPacks = base.GenSystemSettingPack();

            // This pack is created with NeedPWD = true; the password pack built below does not set
            // that flag.
            var pack = new SystemSettingPack(BmsInstance) { NeedPWD = true, Title = Common.GlobalMaster.GetStringResourceByKey("Charge", "CommlockEnable") };

            // One config drives two sub-commands: its Read button, titled Open, queues
            // C_0xFFH(231), which is sub-command 0xE7. Its Write button, titled Close, queues
            // C_0xFFH(233), which is 0xE9 and goes through the default branch of C_0xFFH as a
            // single data byte.
            SystemConfig cfg = new SystemConfig("ChargeCommlockEnableTerminalMode", Common.GlobalMaster.GetStringResourceByKey("Terminal", "Mode"), 0);

            cfg.ReadTitle = Common.GlobalMaster.GetStringResourceByKey("Open");
            cfg.CanRead = true;
            cfg.Read = new RelayCommand(() =>
            {
                // The SendPack built by C_0xFFH is only queued here; the device's reply is decoded
                // later in AnalyseData, not in this command.
                Common.GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(231));
            });

            cfg.WriteTitle = Common.GlobalMaster.GetStringResourceByKey("Close");
            cfg.CanWrite = true;
            cfg.Write = new RelayCommand(() =>
            {
                // 233 has no case of its own in C_0xFFH, so the frame carries just the byte 0xE9
                // after the 0xFF command.
                Common.GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(233));
            });

            pack.Configs.Add(cfg);

            // Text status box whose Read button sends sub-command 0xE8 (232). The 0xE8 answer
            // inside the 0xFF branch of AnalyseData writes Enable or Disable back into this config
            // by the key CommlockEnableEnabledStatus, so both key strings must stay identical.
            cfg = new SystemConfig($"CommlockEnableEnabledStatus", Common.GlobalMaster.GetStringResourceByKey("Enabled", "Status"));

            cfg.IsText = true;
            cfg.IsTextBox = true;
            cfg.CanRead = true;
            cfg.Read = new RelayCommand(() =>
            {
                Common.GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(232));
            });

            pack.Configs.Add(cfg);

            // The lock pack is complete with two configs and is appended before the password pack.
            retPacks.Add(pack);

            pack = new SystemSettingPack
            {
                Title = Common.GlobalMaster.GetStringResourceByKey("Password")
            };

            // The keys Password|Password and Password|SetPwd must match the lookups in
            // CheckPassWorld and SetNewPassWorld. Those handlers fetch the typed text again
            // through GlobalMaster.GetSystemConfig rather than through this cfg object, and the
            // Read button titled Yes acts as the confirm action.
            cfg = new SystemConfig($"Password|Password", Common.GlobalMaster.GetStringResourceByKey("Password"))
            {
                IsText = true,
                IsTextBox = true,
                CanRead = true,
                ReadTitle = Common.GlobalMaster.GetStringResourceByKey("Yes"),
                Read = new RelayCommand(CheckPassWorld)
            };
            pack.Configs.Add(cfg);

            // Second text box in the same pack; its Yes button stores a new password instead of
            // checking one.
            cfg = new SystemConfig($"Password|SetPwd", Common.GlobalMaster.GetStringResourceByKey("SetPwd"))
            {
                IsText = true,
                IsTextBox = true,
                CanRead = true,
                ReadTitle = Common.GlobalMaster.GetStringResourceByKey("Yes"),
                Read = new RelayCommand(SetNewPassWorld)
            };
            pack.Configs.Add(cfg);

            retPacks.Add(pack);
            // CommlockPage is inherited; its pack comes last in the returned collection.
            retPacks.Add(CommlockPage());

            return retPacks;
        }
        /// <summary>
        /// Sends the entered text through the MvvmLight Messenger with the token cPwdChangeCheck.
        /// No comparison happens in this method; any check is done by a recipient registered for
        /// that token.
        /// </summary>
        private void CheckPassWorld()
        {
            Messenger.Default.Send(GlobalMaster.GetSystemConfig("Password|Password").SetStrValue, "cPwdChangeCheck");
        }
        /// <summary>
        /// Accepts a new password only if the whole text is 6 to 15 characters other than a
        /// newline: abc12 (5 characters) is rejected with the SetPwdFail notice, while abc123 is
        /// stored.
        /// </summary>
        private void SetNewPassWorld()
        {
            string newpwd = GlobalMaster.GetSystemConfig("Password|SetPwd").SetStrValue;
            if(Regex.IsMatch(newpwd, "^.{6,15}$"))
            {
                // On success the text is stored in SysConfig.cPassword in the form returned by
                // StrEncrypt.Encrypt and written out with Save(false) before the success notice
                // appears.
                ConfigManager cm = BootStrapper.Resolve<ConfigManager>();
                cm.SysConfig.cPassword = StrEncrypt.Encrypt(newpwd);
                cm.Save(false);
                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdSuccesss"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Success);
            }
            else
            {
                // On rejection nothing is saved and the previous cPassword stays in place.
                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdFail"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 通信防盗阈值
        /// </summary>
        private double CommunicationAntiTheftThreshold
        {
            // Every read and write looks the CommlockThreshold config up by key, so the value
            // lives in that shared config, not in this object. C_0xFFH appends it to sub-command
            // 0xEE, and the 0xEF answer in AnalyseData overwrites it.
            get
            {
                return GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue;
            }

            set
            {
                GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue = value;
            }
        }

        /// <summary>
        /// 通信防盗启用状态
        /// </summary>
        private string CommunicationAntiTheftEnableState
        {
            // Backed by the CommlockEnabledStatus config, which is a different key from
            // CommlockEnableEnabledStatus. The 0xEF answer writes Enable when data[3] is 1 and
            // Disable otherwise.
            get
            {
                return GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue;
            }

            set
            {
                GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue = value;
            }
        }

        /// <summary>
        /// 通信防盗受保护状态
        /// </summary>
        private string CommunicationAntiTheftProtectedState
        {
            // Backed by the CommlockProtectStatus config; the 0xEF answer writes Enable when
            // data[4] is 1 and Disable otherwise.
            get
            {
                return GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue;
            }

            set
            {
                GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue = value;
            }
        }

        #region 生成指令
        /// <summary>
        /// 生成命令
        /// </summary>
        /// <param name="data">参数，唯一参数为指令</param>
        /// <returns>指令包</returns>
        public override dynamic C_0xFFH(dynamic data)
        {
            // Every frame built here uses command byte 0xFF. The dynamic argument is cast to a
            // byte and becomes the first data byte, so callers pass sub-commands such as 231
            // (0xE7) or 232 (0xE8).
            SendPack pack = new SendPack();

            byte cmd = 0xFF;

            // bData always begins with exactly one byte; the switch only decides what is appended
            // after it.
            byte[] bData = new byte[] { 0x00 };


            switch ((byte)data)
            {
                // For 0xEC and 0xED the stored RandomChar bytes follow the sub-command byte.
                // RandomChar starts empty and is filled only by a 6-byte 0xFF answer, so until
                // such an answer has been parsed these frames carry just the sub-command byte.
                case 0xEC:
                case 0xED://解决配置串口参数和通信保护参数指令与时间设置指令混淆的问题，新增一个字节，校验码
                    {
                        bData[0] = (byte)data;
                        // Concat with an empty RandomChar leaves bData unchanged at one byte.
                        bData = bData.Concat(RandomChar).ToArray();
                        break;
                    }
                // 0xEE appends the threshold read from the CommlockThreshold config through the
                // property above, converted to bytes by GlobalMaster.Int2ByteArray. The value must
                // already be in that config when the frame is built.
                case 0xEE:
                    {
                        bData[0] = (byte)data;
                        bData = bData.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray();
                        break;
                    }
                // 0xE7 and 0xE8 send only the sub-command byte, exactly like the default branch.
                case 0xE7:
                case 0xE8:
                    {
                        bData[0] = (byte)data;
                        break;
                    }
                default:
                    {
                        // Any other value, including 0xE9 from the Close button, is sent as the
                        // sub-command byte alone.
                        bData[0] = (byte)data;
                        break;
                    }
            }

            // GenCommand builds the final frame from the data bytes, the BMS address and the 0xFF
            // command. The SendPack carries both that frame and the command byte.
            var chk = GenCommand(bData, BmsInstance.Adr, cmd);
            pack.Command = chk;
            pack.Cmd = cmd;

            // The pack is returned as dynamic and goes straight to CheckConnect2TransferEnqueue,
            // as in the setting buttons above.
            return pack;
        }
        #endregion

        #region 解析数据
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_rpack">接收的数据包</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Dispatches on the reply's command byte. Most branches call
            // GlobalMaster.RestoreStatus once a packet is accepted. The failure paths of 0x42 and
            // 0x44 increment TaskManager.errIndex instead, and 0x90 resets the timeout counters
            // without calling it.
            var code = _rpack.cmd;
            switch (code)
            {
                // Accepted only when at least 20 (0x14) bytes arrived. The whole payload is read
                // as ASCII and every NUL and space character is removed, so text padded with
                // spaces and NULs is stored without them. Shorter replies are ignored without
                // RestoreStatus.
                case 0x00:
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length >= 0x14)
                            {
                                GlobalMaster.RestoreStatus();
                                BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "")?.Replace(" ", "");
                            }
                        }

                        break;
                    }

                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The first payload byte is passed to InitPACKS. The communication and
                            // timeout counters of the pack selected in SerialConnectViewModel are
                            // then reset to 0, and TaskManager.Analysed is set.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//清除超时计数器
                        }
                        break;
                    }

                // Analog data for the first pack only. The PACKAnalog constructor is told whether
                // the first byte of PACKCOMMAND was 0xFF, and only packs[0] (packindex 0) of its
                // result is used.
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;//个机
                            // When the analog data has no first pack, the else branch below logs a
                            // length error and increments errIndex.
                            if (analog != null && analog.packs != null && analog.packs.Length > packindex && analog.packs[packindex] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // Plausibility check: the summed single-battery voltages must lie
                                // within 80 to 120 percent of the reported pack voltage, in the
                                // same raw units. For example, PackAllVoltage 52000 allows sums
                                // from 41600 to 62400; a sum of 51980 passes.
                                double allv = 0;
                                foreach (var item in analog.packs[packindex].SingleBatteryVoltages)
                                {
                                    allv += item;
                                }
                                // A sum outside that range, such as 30000 against 52000, is logged
                                // when SysConfig.Log is on and counted in errIndex. The method
                                // then returns before any monitoring field is written or
                                // RestoreStatus is called.
                                if (allv < analog.packs[packindex].PackAllVoltage * 0.8 || allv > analog.packs[packindex].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                       LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    return;
                                }

                                // MonitoringData is indexed by SelectPack - 1 because SelectPack
                                // counts from 1. Voltages are divided by 1000 and currents by 100
                                // for display, so raw 52000 becomes 52 and raw -1500 becomes -15.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000;//总电压
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100;//总电流
                                // SOH, SOC, cycles and both capacities are copied without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;//SOH
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;//SOC
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;//循环
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;//剩余容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;//满充容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[packindex].IndependentVoltage / 1000;//独立电压
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[packindex].IndependentCurrent / 100;//独立电流

                                // The single-battery list and its extremes are updated only when
                                // the packet reports at least one entry; a count of 0 leaves the
                                // previous values as they were.
                                if (analog.packs[packindex].BatteryNum > 0)
                                {
                                    // The ObservableCollection is rebuilt through
                                    // CheckBeginInvokeOnUI, which runs the lambda at once on the
                                    // UI thread and queues it otherwise. The max and min fields
                                    // below can therefore be set before the list itself has
                                    // changed.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Alarm and balance flags come from 0x44 replies, not
                                        // 0x42, so they are copied out before Clear and handed
                                        // back by position. With 16 old entries and 16 new ones
                                        // the flags are kept. With 15 old and 16 new, every entry
                                        // gets the defaults 0 and false.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> sinAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> isblances = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                sinAlarms.Add(item.Alarm);
                                                isblances.Add(item.IsBalanced);
                                            }
                                            // Clear runs after the flags were saved; doing it
                                            // first would lose them.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                            {
                                                // The guards test packs[0], the same pack as
                                                // packindex 0. Once BatteryNum is no larger than the
                                                // saved count, sinAlarms[i] and isblances[i] exist
                                                // for every i in the loop.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= sinAlarms.Count ? sinAlarms[i] : 0, analog.packs[0].BatteryNum <= isblances.Count ? isblances[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // With an empty previous list, entries are created
                                            // from the voltage alone, leaving alarm and balance at
                                            // the SingleBatteryVoltage defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });

                                    // Extremes come from the raw voltage array. Array.IndexOf
                                    // returns the first match, so on ties the lower number wins:
                                    // voltages 3300, 3310, 3290, 3310 give max 3310 at entry 2,
                                    // min 3290 at entry 3 and a difference of 20.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // Temperatures use the same rebuild-on-UI pattern. The last two
                                // raw values are labelled with the MOS and environment headers,
                                // and every earlier one gets the numbered header starting at 1.
                                if (analog.packs[packindex].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // A previous alarm is reused whenever index i exists in
                                        // the old list, otherwise AlarmEnum.None. Unlike the
                                        // single-battery list, this still keeps alarms when the
                                        // count grows.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> sinAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                sinAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // With TemperatureNum 6, indexes 0 to 3 get headers
                                            // numbered 1 to 4, index 4 the MOS header and index 5
                                            // the environment header. With TemperatureNum 1 the
                                            // single value gets only the environment header,
                                            // because i == TemperatureNum - 1 is the first test
                                            // that holds.
                                            for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    // Raw values are converted as (raw - 2730) * 0.1 and
                                                    // rounded to one decimal, so 2980 gives 25.0 and
                                                    // 2630 gives -10.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((analog.packs[packindex].Temperatures[i] - 2730) * 0.1), 1), i < sinAlarms.Count() ? sinAlarms[i] : PACKData.AlarmEnum.None));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[packindex].Temperatures[i] - 2730) * 0.1), 1), i < sinAlarms.Count() ? sinAlarms[i] : PACKData.AlarmEnum.None));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[packindex].Temperatures[i] - 2730) * 0.1), 1), i < sinAlarms.Count() ? sinAlarms[i] : PACKData.AlarmEnum.None));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill with no earlier list: same labels and
                                            // conversion, with alarms left at the TemperatureInfo
                                            // default.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((analog.packs[packindex].Temperatures[i] - 2730) * 0.1), 1)));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[packindex].Temperatures[i] - 2730) * 0.1), 1)));
                                                }
                                                else if (i == analog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[packindex].Temperatures[i] - 2730) * 0.1), 1)));
                                                }
                                            }
                                        }

                                    });
                                }

                                // CurrentMonitoringData points at the selected pack's entry, so it
                                // is the same object the queued UI lambdas keep updating.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                // RestoreStatus runs only on this success path; both failure paths
                                // of 0x42 skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                        break;
                    }

                // Alarm and state packet for the first pack. All decoding sits inside try/catch:
                // any exception is logged when SysConfig.Log is on and counted in errIndex, just
                // like the missing-pack case.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                int packindex = 0;
                                if (alarms != null && alarms.packs[packindex] != null)
                                {



                                    // CurrentAdr and VAlarm are set before the per-item updates,
                                    // so they change even if a later step throws into the catch.
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    BmsInstance.VAlarm = alarms.packs[packindex].PACKAllVoltage;

                                    // The two equalisation bytes are turned into a balance array
                                    // by BalancedStatus2Array and read by index in the loop below.
                                    bool[] balancedstatus = BalancedStatus2Array(new byte[] { alarms.packs[packindex].EqualisationStates1, alarms.packs[packindex].EqualisationStates2 });

                                    // Per-battery alarms are applied only when the list built by
                                    // the latest 0x42 reply has exactly as many entries as this
                                    // packet reports; otherwise they are skipped. A 0x42 reply
                                    // therefore has to come first before 0x44 results appear per
                                    // entry.
                                    if (alarms.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[packindex].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[packindex].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[packindex].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedstatus[i];
                                        }
                                    }

                                    // Temperature alarms follow the same rule: the counts must
                                    // match exactly, and the alarms are written by position.
                                    if (alarms.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[packindex].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[packindex].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[packindex].TemperatureAlarms[i];
                                        }
                                    }

                                    // Bit 0 of AlarmStates[10] drives the no-input-source state,
                                    // and bit 7 of ProtectStates2 drives the fully-charged flag.
                                    // In InstructionsStates, bit 1 is the charge MOS, bit 2 the
                                    // discharge MOS and bit 7 the heater.
                                    BmsInstance.PackStates.UpdateCommEnableNoInputSource((alarms.packs[packindex].AlarmStates[10] & 0x01) == 0x01);
                                    BmsInstance.PackStates.FullyCharge = (alarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[packindex].InstructionsStates & 0x80) == 0x80);

                                    // Bit 5 of InstructionsStates gives AC input and bit 0 the
                                    // limit flag. For example, 0x23 sets limit, charge MOS and AC
                                    // input and clears discharge MOS and heater.
                                    BmsInstance.PackStates.ACin = (alarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (alarms.packs[packindex].InstructionsStates & 0x01) == 0x01;
                                    // Charge and discharge direction come from the sign of
                                    // SelectCurrent stored by the last 0x42 reply, not from this
                                    // packet. A current of exactly 0 sets both to false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    // Bits 5 and 4 of ControlStates are inverted, so a set bit
                                    // turns the LED alarm or the limit switch off. Bit 0 is used
                                    // as is for the beeper. For example, ControlStates 0x21 shows
                                    // LED alarm off, limit on and beeper on.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[packindex].ControlStates & (0x1 << 5)) == (0x1 << 5)));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[packindex].ControlStates & (0x1 << 4)) == (0x1 << 4)));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[packindex].ControlStates & 0x1) == 0x1);//BMS蜂鸣器开关（1开0关）

                                    // Fault, protection and warning texts are stored per pack at
                                    // SelectPack - 1 and then copied into the Current properties.
                                    // The inherited GetFaultStr, GetProtectStr and GetAlarmStr
                                    // also decode 0xA1 history records.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[packindex].ErrStates, alarms.packs[packindex].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[packindex].ProtectStates1, alarms.packs[packindex].ProtectStates2, alarms.packs[packindex].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[packindex].AlarmStates1, alarms.packs[packindex].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // One-shot initialisation: while DefaultStatus is true, the
                                    // first accepted 0x44 reply copies the inverted bit 3 of
                                    // ControlStates into config 0x99_0809 and clears the flag.
                                    // Later replies then no longer touch that config.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & (0x1 << 3)) == (0x1 << 3));
                                        DefaultStatus = false;
                                    }

                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog($"解析44命令失败,丢弃");
                                    }
                                    // Missing first pack: nothing is updated, RestoreStatus is
                                    // skipped and only errIndex grows.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃，"+ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }

                        }
                        break;

                    }

                // Software version: only an exact 20-byte payload is accepted, decoded as ASCII
                // with NUL and space characters removed. Any other length is ignored without
                // RestoreStatus.
                case 0xC1:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length == 0x14)
                        {
                            GlobalMaster.RestoreStatus();
                            string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 0x14)?.Replace("\0", "")?.Replace(" ", "");
                            BmsInstance.SoftWareVersion = softwareVersion;
                            BmsInstance.CurrentAdr = _rpack.adr;
                        }

                        break;
                    }

                // Splits a text payload into BMSInfo and PACKInfo. The character count s1len is
                // half of InfoLen: the first 20 characters go to BMSInfo, and those from position
                // 20 up to s1len - 1 go to PACKInfo.
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            int s1len = _rpack.InfoLen / 0x02;
                            byte[] s1 = new byte[0x14];
                            bool sn1infoenable = false;
                            int s2len = s1len - 0x14;
                            byte[] s2 = new byte[Math.Max(s2len, 0)];
                            string s1str = string.Empty;
                            string s2str = string.Empty;

                            // InfoLen 80 gives s1len 40, so characters 0 to 19 form BMSInfo and 20
                            // to 39 form PACKInfo. With InfoLen 40 only BMSInfo is written and
                            // PACKInfo keeps its previous value, because sn1infoenable is set only
                            // once an index past 19 is reached.
                            for (int i = 0; i < s1len; i++)
                            {
                                if (i <= 0x13)
                                {
                                    // The whole payload is decoded again on each iteration and one
                                    // character is taken at position i, so the payload must hold
                                    // at least s1len bytes for Substring to succeed.
                                    string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    s1str += str;
                                }
                                else
                                {
                                    sn1infoenable = true;
                                    if (i - 0x14 < s2len)
                                    {
                                        string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        s2str += str;
                                    }
                                }

                            }
                            // Replace removes every NUL and every space, including spaces inside
                            // the text, not only padding.
                            s1str = s1str?.Replace("\0", "")?.Replace(" ", "");
                            if (sn1infoenable)
                            {
                                s2str = s2str?.Replace("\0", "")?.Replace(" ", "");
                                BmsInstance.PACKInfo = s2str;
                            }
                            // BMSInfo is always assigned here, even when its text ends up empty
                            // after stripping.
                            BmsInstance.BMSInfo = s1str;
                        }

                        break;
                    }

                // One history record per reply. A null payload clears IsReadBoardRecords, an empty
                // one clears it and returns, and any exception while parsing clears it as well.
                case 0xA1:
                    {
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
                                byte[] datas = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                data.PackNo = 1;
                                // Fields are read in a fixed order through index: six date and
                                // time bytes; a count with that many 16-bit voltages; a count with
                                // that many 16-bit temperatures; current, total voltage, remaining
                                // and full capacity; five status bytes; and an optional final
                                // byte.
                                int index = 0;
                                string year = string.Empty;
                                // The first byte is an offset added to 2000, and the other parts
                                // are written without zero padding, so a month byte of 3 appears
                                // as 3 here, unlike the D2 formatting in the 0xB1 branch.
                                year += ((int)datas[index++] + 2000).ToString();
                                year += "-";
                                year += datas[index++].ToString();
                                year += "-";
                                year += datas[index++].ToString();
                                year += " ";
                                year += datas[index++].ToString();
                                year += ":";
                                year += datas[index++].ToString();
                                year += ":";
                                year += datas[index++].ToString();
                                data.DataTime = year;
                                // Index is the position this record will take in BoardData, taken
                                // from the count before the record is added on the UI thread.
                                data.Index = BmsInstance.BoardData.Count + 1;
                                #region 单体
                                // Each 16-bit value is big-endian: C# evaluates the left
                                // datas[index++] first, so bytes 0x0C then 0xE4 give (0x0C << 8) +
                                // 0xE4 = 3300.
                                int nsersize1 = datas[index++];
                                for (int i = 0; i < nsersize1; i++)
                                {
                                    data.SingleBMSVoltages.Add(((datas[index++] << 8) + datas[index++]));
                                }
                                #endregion
                                #region 温度
                                int nsersize2 = datas[index++];
                                for (int i = 0; i < nsersize2; i++)
                                {
                                    // Temperatures use (raw - 2730) / 10.0, so raw 2980 gives 25.
                                    double value = (((datas[index++] << 8) + datas[index++]) - 2730) / 10.0;
                                    data.Temperatures.Add(value);
                                }
                                #endregion
                                // The cast to short makes the current signed before scaling:
                                // 0xFF38 is -200 and becomes -2, while 0x00C8 becomes 2.
                                data.Current = (short)((datas[index++] << 8) + datas[index++]) / 100.0;
                                // Total voltage is divided by 1000, so 52000 gives 52.
                                data.TotalVoltage = ((datas[index++] << 8) + datas[index++]) / 1000.0;
                               
                                // Both capacities are multiplied by 10, so a raw 500 is stored as
                                // 5000.
                                data.RemainingCapacity = ((datas[index++] << 8) + datas[index++])*10;
                                data.FullCapacity = ((datas[index++] << 8) + datas[index++])*10;

                                // SOC is computed from the record's own capacities, since no SOC
                                // field is read. It is rounded to a whole number and clamped to
                                // the range 0 to 100; remaining 5000 and full 10000 give 50.
                                double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (soc > 100) soc = 100;
                                if (soc < 0) soc = 0;
                                data.SOC =soc;
                                #region 告警信息
                                // Status bytes in reading order: two protection bytes, one byte
                                // passed on as the fault code, two warning bytes, then the
                                // optional byte.
                                byte protectsata1 = datas[index++];
                                byte protectsata2 = datas[index++];
                                byte packnum = datas[index++];
                                byte alarmsate1 = datas[index++];
                                byte alarmsata2 = datas[index++];
                                byte hsvsata = 0;
                                // The optional byte is read only if at least one byte remains
                                // after the warning bytes; otherwise hsvsata stays 0.
                                if (datas.Count() >= index + 1)
                                {
                                    hsvsata = datas[index++];
                                }
                                #endregion
                                // Highest, lowest and spread come from the record's voltage list,
                                // not from any transmitted value.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                // The byte read into packnum goes to GetFaultStr as its first
                                // argument with 0 as the second. The optional byte fills the
                                // GetProtectStr slot that the 0x44 branch fills with
                                // InstructionsStates.
                                data.ErrMsg = GetFaultStr(packnum, 0);
                                data.ProtectMsg = GetProtectStr(protectsata1, protectsata2, hsvsata);
                                data.WarnningMsg = GetAlarmStr(alarmsate1, alarmsata2);
                                // While isGenedSaveRecordsCloumn is false, a GenBoardColumn
                                // message carries this record's voltage and temperature counts;
                                // the flag itself is not changed in this method.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // Adding the record and sending ScrollLast1 happen together on the
                                // UI thread, through CheckBeginInvokeOnUI.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // A short packet or any other failure during parsing ends record
                                // reading; the partly built record is not added.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }

                // BMS clock reply: six bytes give the offset from 2000, then month, day, hour,
                // minute and second. Each part after the first is padded to two digits, and the
                // text is stored in BMSTime.
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] datas = _rpack.Bytes;
                            string sTime = string.Empty;
                            sTime += ((int)datas[0] + 2000).ToString();
                            sTime += "-";
                            sTime += datas[1].ToString("D2");
                            sTime += "-";
                            sTime += datas[2].ToString("D2");
                            sTime += " ";
                            sTime += datas[3].ToString("D2");
                            sTime += ":";
                            sTime += datas[4].ToString("D2");
                            sTime += ":";
                            sTime += datas[5].ToString("D2");
                            BmsInstance.BMSTime = sTime;
                            // The success indicator is shown for one second on a background task,
                            // so this method returns at once instead of sleeping.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // The paired branches from here track a 15-step parameter transfer. Each write
                // acknowledgement sets ReadStatu to Writing (k/15), and its partner read reply
                // sets Reading (k/15) and decodes values. Step order differs from code order:
                // D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9,
                // DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14. E6/E7 close the transfer.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-zero num shows the error indicator for two seconds and hides
                            // the executing indicator on a background task. The status text is
                            // still updated afterwards.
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
                    }
                // Read reply for FormCfg1[0]: an enable byte (non-zero means enabled), three
                // big-endian 16-bit values divided by 1000 and shown with three decimals, then a
                // delay byte multiplied by 100.
                case 0xD1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Values are decoded even when num is non-zero; the error indicator
                            // runs alongside the decoding.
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[0].IsEnable = data[index++] != 0;
                            // Bytes 0x0E 0x10 give 3600, shown as 3.600.
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(cv1 / 1000.0, 3).ToString("F3")));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(cv2 / 1000.0, 3).ToString("F3")));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(cv3 / 1000.0, 3).ToString("F3")));
                            // The delay is a single byte, so a value of 5 is shown as 500 and the
                            // largest possible is 25500.
                            byte cv4 = data[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((cv4 * 100).ToString());
                        }
                        break;
                    }

                case 0xD2:
                    {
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
                    }
                // Same layout as 0xD1, stored into FormCfg1[1].
                case 0xD3:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = data[index++] != 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(cv1 / 1000.0, 3).ToString("F3")));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(cv2 / 1000.0, 3).ToString("F3")));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(cv3 / 1000.0, 3).ToString("F3")));
                            byte cv4 = data[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((cv4 * 100).ToString());
                        }
                        break;
                    }

                case 0xD4:
                    {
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
                    }
                // Same layout as 0xD1, stored into FormCfg1[2], and reported as step 4.
                case 0xD5:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = data[index++] != 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(cv1 / 1000.0, 3).ToString("F3")));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(cv2 / 1000.0, 3).ToString("F3")));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(cv3 / 1000.0, 3).ToString("F3")));
                            byte cv4 = data[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((cv4 * 100).ToString());
                        }
                        break;
                    }
                case 0xD6:
                    {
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
                    }
                // Same layout as 0xD1, stored into FormCfg1[3], and reported as step 3.
                case 0xD7:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = data[index++] != 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(cv1 / 1000.0, 3).ToString("F3")));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(cv2 / 1000.0, 3).ToString("F3")));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(cv3 / 1000.0, 3).ToString("F3")));
                            byte cv4 = data[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((cv4 * 100).ToString());
                        }
                        break;
                    }
                case 0xD8:
                    {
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
                    }
                // Read reply for BmsCfgs[0]: an enable byte, two unsigned 16-bit values passed to
                // SetValue without scaling, and a byte multiplied by 100, so 3 gives 300.
                case 0xD9:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = data[index++] != 0;
                            ushort dv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(dv1);
                            ushort dv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(dv2);
                            byte dv3 = data[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(dv3 * 100);
                        }
                        break;
                    }

                case 0xDA:
                    {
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
                    }
                // Read reply for BmsCfgs[2]: the two 16-bit values are read as signed and stored
                // as absolute values, so 0xFF9C (-100) is stored as 100. The final byte is
                // multiplied by 100.
                case 0xDB:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = data[index++] != 0;
                            short dv1 = (short)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(dv1));
                            short dv2 = (short)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dv2));
                            byte dv3 = data[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(dv3 * 100);
                        }
                        break;
                    }
                case 0xDC:
                    {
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
                    }
                // Read reply for two forms that share one enable byte: FormCfg2[0] takes the first
                // three values and FormCfg2[2] the next three.
                case 0xdd:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[0].IsEnable = data[index++] != 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            // Each value is divided by 10, rounded to two decimals, reduced by 273
                            // and shown with two decimals. For example, 3230 gives 323 - 273 =
                            // 50.00, and 2630 gives -10.00.
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(cv1 / 10.0, 2) - 273).ToString("F2")));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(cv2 / 10.0, 2) - 273).ToString("F2"));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(cv3 / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[2] has no enable byte of its own and copies the flag of
                            // FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort cv4 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(cv4 / 10.0, 2) - 273).ToString("F2"));
                            ushort cv5 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(cv5 / 10.0, 2) - 273).ToString("F2"));
                            ushort cv6 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(cv6 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xde:
                    {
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
                    }
                // Same layout as 0xDD, filling FormCfg2[1] and then FormCfg2[3]; FormCfg2[3]
                // copies the enable flag of FormCfg2[1].
                case 0xdf:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[1].IsEnable = data[index++] != 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(cv1 / 10.0, 2) - 273).ToString("F2"));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(cv2 / 10.0, 2) - 273).ToString("F2"));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(cv3 / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort cv4 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(cv4 / 10.0, 2) - 273).ToString("F2"));
                            ushort cv5 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(cv5 / 10.0, 2) - 273).ToString("F2"));
                            ushort cv6 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(cv6 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE2:
                    {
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
                    }
                // Read reply that fills further entries of BmsCfgs[2] and has no enable byte. A
                // signed 16-bit value goes to Configs[3] as its absolute value, and a byte
                // multiplied by 25 goes to Configs[4], so 4 gives 100.
                case 0xE3:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            short dv1 = (short)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dv1));
                            byte dv2 = data[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(dv2 * 25);
                        }
                        break;
                    }
                case 0xE4:
                    {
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
                    }
                // Only the first payload byte is used, multiplied by 25, for
                // BmsCfgs[2].Configs[5]; index is not advanced because nothing else is read.
                case 0xE5:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            byte dv1 = data[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(dv1 * 25);

                        }
                        break;
                    }
                case 0xA8:
                    {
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
                    }
                // Read reply for step 13: the first 16-bit value is divided by 1000 (3650 gives
                // 3.65) into BmsCfgs[3].Configs[2], and the second is stored unscaled in
                // Configs[3].
                case 0xA0:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(cv1 / 1000.0);
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(cv2);
                        }
                        break;
                    }
                case 0xB5:
                    {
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
                    }
                // Step 12 fills Configs[0] and [1] of the same BmsCfgs[3] group with the same
                // scaling as 0xA0, so steps 12 and 13 together populate its first four entries.
                case 0xB6:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue((cv1 / 1000.0));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(cv2);
                        }
                        break;
                    }
                case 0xAE:
                    {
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
                    }

                // Read reply for BmsCfgs[1] with no enable byte: a 16-bit value divided by 1000,
                // an unscaled 16-bit value, and an unscaled byte.
                case 0xAF:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue((cv1 / 1000.0));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(cv2);
                            byte cv3 = data[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(cv3);
                        }
                        break;
                    }
                case 0xE0:
                    {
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
                    }

                // Read reply for FormCfg2[4]: an enable byte and three values using the same
                // divide-by-10-minus-273 conversion as 0xDD.
                case 0xE1:
                    {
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[4].IsEnable = data[index++] != 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(cv1 / 10.0, 2) - 273).ToString("F2")));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(cv2 / 10.0, 2) - 273).ToString("F2")));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(cv3 / 10.0, 2) - 273).ToString("F2")));
                        }
                        break;
                    }

                // Final write acknowledgement. Unlike the earlier steps, the executing indicator
                // is hidden whether or not num reports an error, and ReadStatu is cleared to end
                // the progress text.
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
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                        break;
                    }
                // Final read reply: hides the executing indicator, clears ReadStatu, then fills
                // FormCfg2[6] followed by FormCfg2[5]. FormCfg2[5] copies the enable flag of
                // FormCfg2[6].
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
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg2[6].IsEnable = data[index++] != 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(cv1 / 10.0, 2) - 273).ToString("F2")));
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(cv2 / 10.0, 2) - 273).ToString("F2")));
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(cv3 / 10.0, 2) - 273).ToString("F2")));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort cv4 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(cv4 / 10.0, 2) - 273).ToString("F2")));
                            ushort cv5 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(cv5 / 10.0, 2) - 273).ToString("F2")));
                            ushort cv6 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(cv6 / 10.0, 2) - 273).ToString("F2")));
                        }
                        break;
                    }

                // Three big-endian 16-bit values are multiplied by 10 into SystemCfgs[5], so 120
                // gives 1200, followed by a one-second success indicator.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = cv1 * 10;
                            ushort cv2 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = cv2 * 10;
                            ushort cv3 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = cv3 * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Reply code 0xED stores one unsigned 16-bit value unscaled in
                // SystemCfgs[3].Configs[0] and flashes success.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] data = _rpack.Bytes;
                            int index = 0;
                            ushort cv1 = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = cv1;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }

                // Protocol options are accepted only as exactly three bytes: a CAN protocol code,
                // an RS485 protocol code and the mode. Any other length resets all three settings
                // to -1.
                case 0xEB://读取协议选项
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] data = _rpack.Bytes;
                            int index = 0;

                            if (data.Length == 3)
                            {
                                byte command;
                                byte gparam1;

                                command = data[index++];
                                gparam1 = data[index++];
                                BmsInstance.ProtocolSetting.Mode = data[index++];
                                // Codes are mapped to positions in the inherited CANProtocolCodes
                                // and RS485ProtocolCodes lists. The loops do not stop at a match,
                                // so the last matching position wins, and a code with no match
                                // leaves the earlier selection unchanged.
                                for (int i = 0; i < CANProtocolCodes.Count(); i++)
                                {
                                    if (CANProtocolCodes[i].Code == command)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                    }
                                }
                                for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                                {
                                    if (RS485ProtocolCodes[i].Code == gparam1)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    }
                                }
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }

                // Answers to the 0xFF sub-commands built by C_0xFFH. They are processed only when
                // num is 0 and the payload is non-empty, and the first payload byte names the
                // sub-command being answered.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                            {
                                #region 指令错误
                                byte[] data = _rpack.Bytes;
                                switch (data[0])
                                {
                                    case 0xE5:
                                        {
                                            // The 0xE5 answer counts as success only if it is
                                            // longer than 25 bytes and its first 25 bytes equal
                                            // the fixed byte table. A longer payload that differs
                                            // shows the error indicator, and a payload of 25 bytes
                                            // or fewer shows nothing.
                                            if (data.Length > 25)
                                            {
                                                byte[] err = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                                // Take(25) copies the leading bytes, and
                                                // SequenceEqual compares them with the table
                                                // position by position, including length.
                                                byte[] data25 = data.Take(25).ToArray();
                                                bool equly = data25.SequenceEqual(err);
                                                if (equly)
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
                                            break;
                                        }
                                    case 0xE8:
                                        {
                                            // Answer to the status read sent from the
                                            // CommlockEnableEnabledStatus config: data[1] equal to
                                            // 1 writes Enable into that config, and any other
                                            // value writes Disable.
                                            GlobalMaster.GetSystemConfig("CommlockEnableEnabledStatus").SetStrValue = data[1] == 1 ? "Enable" : "Disable";
                                            break;
                                        }
                                    case 0xEF:
                                        {
                                            // The threshold is big-endian in data[1] and data[2],
                                            // so 0x01 0x2C gives 300. data[3] and data[4] give the
                                            // enable and protected states, with 1 meaning Enable,
                                            // and all three pass through the properties into their
                                            // named configs.
                                            CommunicationAntiTheftThreshold = ((data[1] << 8) + data[2]);
                                            CommunicationAntiTheftEnableState = data[3] == 1 ? "Enable" : "Disable";
                                            CommunicationAntiTheftProtectedState = data[4] == 1 ? "Enable" : "Disable";
                                            break;
                                        }
                                    default:
                                        {
                                            #region 校验码
                                            // Any other sub-command answer of exactly six bytes is
                                            // passed through GlobalMaster.Jiami, and the result is
                                            // kept in RandomChar for C_0xFFH to append to later
                                            // 0xEC and 0xED frames. Other lengths leave RandomChar
                                            // as it was.
                                            if (data.Length == 6)
                                            {
                                                RandomChar = GlobalMaster.Jiami(data).ToArray();
                                            }
                                            #endregion  
                                            break;
                                        }
                                }

                                #endregion
                            }
                        }
                        break;
                    }
                // Any other reply code is treated as a plain acknowledgement: num 0 flashes
                // success for one second, and any other value shows the error indicator for two
                // seconds. Null payloads are ignored without RestoreStatus.
                default:
                    {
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
        }
        #endregion
    }
}
