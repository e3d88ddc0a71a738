/*
 * Holds what every protocol link shares: identity and anti-theft state, the abstract frame builder
 * and connection check, and defaults that protocol subclasses override for parsing replies,
 * polling, CAN control and monitoring setup. InitMonitoringData resets the BMS page and status
 * visibility, then derives which pages to show from the requests this link builds. The other
 * helpers turn reply bytes into status text or per-cell flags, and turn user text such as IP or
 * MAC addresses into bytes. GenB35CMD wraps a B35 module payload before GenCommand frames it.
 */
using GalaSoft.MvvmLight;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LorlaTec.Abstract
{
    /// <summary>
    /// 通讯链路基类：RS232Protocal、RS485Protocal、_ModbusProtocal 的共同父类。
    /// 每个协议类按协议名注册，收到的应答交给 AnalyseData，请求帧由 GenCommand 组装。
    /// </summary>
    public abstract partial class CommunicationLink : ObservableObject, IBMS
    {
        /// <summary>
        /// The constructor is protected, so only protocol subclasses construct links; callers reach
        /// them through the container by protocol name.
        /// </summary>
        protected CommunicationLink()
        {
        }

        /// <summary>
        /// 当前 BMS，每次从容器中取，和 SystemSettingPack 一样。
        /// </summary>
        public BMS BmsInstance { get => BootStrapper.Resolve<BMS>(); }

        /// <summary>
        /// 旧写法，同 BmsInstance。
        /// </summary>
        public BMS BMSInstance { get => BmsInstance; }

        /// <summary>
        /// 为 true 时，下一条告警应答把设备的开关状态带入系统配置（如 0x99_0809），之后置回 false。
        /// 软件启动时为 true，"读取"按钮再置为 true。
        /// </summary>
        public bool DefaultStatus { get; set; } = true;

        public CommunicationLinkType LinkType { get; set; }

        /// <summary>
        /// 连接方式（Modbus 链路设为 Modbus）。
        /// </summary>
        public CommunicationLinkType ConnectType { get; set; }

        /// <summary>协议序号</summary>
        public int ProtocolSerial { get; set; }
        /// <summary>协议版本</summary>
        public int ProtocolVersion { get; set; }
        /// <summary>客户序号</summary>
        public int CustomSerial { get; set; }

        /// <summary>
        /// 协议名称字符串，和设备 0x00 应答的协议名比较（BMS.CurrentProtocol）；空串表示不比较。
        /// </summary>
        public string StringProtocol { get; set; } = string.Empty;

        /// <summary>逆变器协议（0xEB）：RS485 协议号列表，位置即界面上的选项</summary>
        public ObservableCollection<ProtocolCode> RS485ProtocolCodes { get; set; } = new ObservableCollection<ProtocolCode>();
        /// <summary>逆变器协议（0xEB）：CAN 协议号列表</summary>
        public ObservableCollection<ProtocolCode> CANProtocolCodes { get; set; } = new ObservableCollection<ProtocolCode>();

        /// <summary>
        /// 防盗挑战应答中的随机字符，随 0xFF 的 0xEC/0xED 子命令一起发回。
        /// </summary>
        public byte[] RandomChar { get; set; } = new byte[0];

        /// <summary>通讯防盗</summary>
        public int CommunicationAntiTheftThreshold { get; set; }
        public string CommunicationAntiTheftEnableState { get; set; } = string.Empty;
        public string CommunicationAntiTheftProtectedState { get; set; } = string.Empty;
        /// <summary>陀螺仪防盗</summary>
        public byte GyroscopeAntiTheftThreshold { get; set; }
        public string GyroscopeAntiTheftEnableState { get; set; } = string.Empty;
        public string GyroscopeAntiTheftProtectedState { get; set; } = string.Empty;

        /// <summary>
        /// EMS 透传数据已发出。
        /// </summary>
        public bool _emsSendData { get; set; }

        /// <summary>
        /// 组装发送指令数据：各链路的帧格式不同（RS232Protocal、RS485Protocal、_ModbusProtocal）。
        /// </summary>
        /// <param name="data">发送原始数据</param>
        /// <param name="adr">协议地址编码</param>
        /// <param name="cmd">命令码</param>
        public abstract byte[] GenCommand(byte[] data, byte adr, byte cmd);

        /// <summary>
        /// 串口是否打开。
        /// </summary>
        public abstract bool CheckConnect();

        /// <summary>
        /// 解析一条应答，按命令码分派。
        /// </summary>
        public virtual void AnalyseData(RecivePack _rpack)
        {
            // 没有自己解析的链路只结束本次通讯。
            GlobalMaster.RestoreStatus();
        }

        /// <summary>
        /// CAN 链路的应答，由 CAN 协议类解析。
        /// </summary>
        public virtual void AnalyseData(CAN_OBJ rPack)
        {
            // A link that does not parse CAN replies still clears the reply counters and marks the
            // link running.
            GlobalMaster.RestoreStatus();
        }

        /// <summary>
        /// 进入监控时的显示：标准 0x44 应答里的开关状态显示，其余隐藏；协议类在此之后再打开自己用到的。
        /// 页面先回到 BMS 初始的样子，再按本链路自己的成员打开，所以换协议后不留前一个协议的页面：
        /// 组汇总请求（GetSummaryData）的链路显示它填的汇总页（0x43 汇总页，0x60 BS 汇总页），
        /// 组协议号请求（GetProtocolSerials）的链路显示逆变器协议；电压、温度参数表（FormCfg1、FormCfg2）
        /// 每个链路都在参数读写（GetParamSetting、SetParamSetting）里收发。
        /// </summary>
        public virtual void InitMonitoringData()
        {
            BMS bms = BmsInstance;
            // Each call clears or sets every flag below, so a page shown by the previous protocol
            // does not survive a switch.
            bms.ShowSpecialHistory = bms.ShowSignalTest = bms.SystemLock_Enable = bms.ShowTest = false;
            bms.ShowEncryption = bms.ShowMesPage = bms.ShowModbusSysSettingPage = false;
            // Only the Cmd of GetSummaryData's result is used here: 0x43 shows the summary page,
            // 0x60 shows the BS summary page, and any other code shows neither.
            byte summary = GetSummaryData(bms.Adr).Cmd;
            bms.ShowSummaryPage = summary == 0x43;
            bms.ShowBSSummaryPage = summary == 0x60;
            // A GetProtocolSerials result with Cmd 0 keeps the inverter protocol setting hidden;
            // any other code shows it.
            bms.ShowProtocolSetting = GetProtocolSerials(bms.Adr).Cmd != 0;
            bms.ShowParaSetting2Page = true;
            PACKStates states = bms.PackStates;
            // These are the switch states carried by the standard 0x44 reply. The flags below are
            // cleared so that subclasses can turn on their own after calling base.
            states.ShowACin = states.ShowChargeMOSState = states.ShowDisChargeMOSState = true;
            states.ShowfullyCharge = states.Showheater = states.ShowLimit = true;
            states.ShownomalChargeCurrent = states.ShownomalDisChargeCurrent = true;
            states.ShowLEDAlarmSwitch = states.ShowBeepAlarmSwitch = states.ShowLimitSwitch = true;
            states.ShowSoldershts = states.ShowStaticBalance = states.ShowCommCHG = states.ShowVolDiffCHG = false;
            states.ShowCommLock = states.ShowWeakCurrent = states.ShowFireEx = states.ShowheaterSwitch = false;
            states.ShowForcedSleep = states.ShowGyroscopeLock = states.ShowPassiveEnableLimitCurrent1 = false;
            states.ShowEnableIdleSleep = states.ShowNoInputSourceAlarm = states.ShowReset = false;
            // DefaultStatus is raised so that the first alarm reply after entering monitoring
            // loads the device's switch states into the system settings.
            DefaultStatus = true;
        }

        /// <summary>
        /// 轮询中每一轮调用一次；返回 null 表示由 TaskManager 做标准的轮询（0x42/0x44），
        /// 非 null 表示链路已自己完成这一轮。
        /// </summary>
        public virtual object Heartbeat()
        {
            return null;
        }

        /// <summary>
        /// 协议切换后刷新界面控件，默认无额外控件。
        /// </summary>
        public virtual void RefreshInterfaceControls()
        {
        }

        /// <summary>
        /// 协议自行轮询（Modbus），返回已发出的请求数；默认不自行轮询。
        /// </summary>
        public virtual int ModbusPolling()
        {
            return 0;
        }

        #region CAN
        /// <summary>
        /// 打开 CAN 设备，返回状态；只有 CAN 协议类经 CAN 适配器连接，默认 -1（未连接）。
        /// </summary>
        public virtual int Connect(int canindex, int baudrate)
        {
            return -1;
        }

        /// <summary>
        /// CAN 轮询一帧，返回已发出的帧数；默认不发送。
        /// </summary>
        public virtual int CANPolling(uint id)
        {
            return 0;
        }

        /// <summary>
        /// CAN 充电 MOS 控制：数据首字节 1 打开，0 关闭。
        /// </summary>
        public virtual CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
        {
            // adr is passed to CANPack as given and the data is a single byte, so true gives
            // {0x01} and false gives {0x00}. The discharge version builds the same frame.
            return new CANPack(adr, new byte[] { (byte)(mosctrl ? 0x01 : 0x00) });
        }

        /// <summary>
        /// CAN 放电 MOS 控制：数据首字节 1 打开，0 关闭。
        /// </summary>
        public virtual CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
        {
            return new CANPack(adr, new byte[] { (byte)(mosctrl ? 0x01 : 0x00) });
        }
        #endregion

        #region 状态字符串
        /// <summary>
        /// 故障状态字节转为文字，每个置位的位一项，逗号分隔；无置位时为 None。
        /// </summary>
        public string GetFaultStr(params int?[] states)
        {
            // The key names the resource whose text prefixes each set bit, so the fault, alarm,
            // protect and status strings differ only in that prefix.
            return StatesStr("fault", states);
        }

        /// <summary>
        /// 告警状态字节转为文字。
        /// </summary>
        public string GetAlarmStr(params int?[] states)
        {
            return StatesStr("告警", states);
        }

        /// <summary>
        /// 保护状态字节（保护状态1、2，指令状态，保护状态3…）转为文字。
        /// </summary>
        public string GetProtectStr(params int?[] states)
        {
            return StatesStr("Protect", states);
        }

        /// <summary>
        /// 系统状态字节转为文字。
        /// </summary>
        public string GetStatusStr(params int?[] states)
        {
            return StatesStr("Status", states);
        }

        /// <summary>
        /// 各位的含义随协议而定，代码未给出，所以每个置位写成"名称 字节号.位号"，如 Protect1.3。
        /// null 的参数表示该字节不存在，跳过但仍占一个字节号。
        /// </summary>
        private string StatesStr(string key, int?[] states)
        {
            // A null states array skips the loop and ends as the None text.
            string str = "";
            if (states != null)
            {
                string name = ResourceText(key);
                for (int i = 0; i < states.Length; i++)
                {
                    // A null byte keeps its position: (null, 0x05) gives name2.0,name2.2, not
                    // name1.0,name1.2.
                    if (states[i] == null)
                    {
                        continue;
                    }
                    // Only bits 0 to 7 are read, so bits above the low byte of each int never
                    // appear.
                    for (int bit = 0; bit < 8; bit++)
                    {
                        if ((states[i].Value & (1 << bit)) != 0)
                        {
                            // Each entry ends with a comma; the last one is trimmed below.
                            str += $"{name}{i + 1}.{bit},";
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(str))
            {
                str = str.TrimEnd(',');
            }
            // This is reached when no byte had a set bit, including when every entry was null.
            if (str == string.Empty)
            {
                str = ResourceText("None");
            }
            return str;
        }

        /// <summary>
        /// 当前语言的文字。
        /// </summary>
        protected virtual string ResourceText(string key)
        {
            // The method is virtual, so a protocol link can supply its own text for a key.
            return ResourceManager.Current.GetStringResourceByKey(key);
        }

        /// <summary>
        /// 均衡状态字节展开为每节电芯一个标志：第一个字节的 bit0 是第 1 节，bit7 是第 8 节，第二个字节接着。
        /// </summary>
        public bool[] BalancedStatus2Array(params byte[] states)
        {
            // Null gives an empty array. Otherwise there are exactly 8 flags per byte, unused bits
            // included: {0x81, 0x01} sets flags 0, 7 and 8, which are cells 1, 8 and 9.
            if (states == null)
            {
                return new bool[0];
            }
            bool[] result = new bool[states.Length * 8];
            for (int i = 0; i < states.Length; i++)
            {
                for (int bit = 0; bit < 8; bit++)
                {
                    result[i * 8 + bit] = (states[i] & (1 << bit)) != 0;
                }
            }
            return result;
        }
        #endregion

        #region 数据转换
        /// <summary>
        /// 当前模拟量：和 PACKAnalog 的 0xFF 解析相同。
        /// </summary>
        public PACKAnalog NowPackAnalog(byte[] bytes, bool isFF, byte adr, int infoLen)
        {
            return new PACKAnalog(bytes, isFF, adr, infoLen);
        }

        /// <summary>
        /// 单个 PACK 的模拟量（0x42）。
        /// </summary>
        protected PACKAnalog PACKAnalog(byte[] bytes, byte adr, int infoLen)
        {
            return new PACKAnalog(bytes, adr, infoLen);
        }

        /// <summary>
        /// "192.168.1.10" 转为 4 个字节；格式不对时返回 null。
        /// </summary>
        public byte[] IsIPAddress(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
            {
                return null;
            }
            var parts = ip.Trim().Split('.');
            if (parts.Length != 4)
            {
                return null;
            }
            byte[] result = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(parts[i], out result[i]))
                {
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// 十六进制字符串（MAC 地址，可带 : - 或空格）转为字节；格式不对时返回 null。
        /// </summary>
        public byte[] StringToByteArray(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
            {
                return null;
            }
            // Separators are removed first, so AA:BB-0C and AABB0C both give {0xAA, 0xBB, 0x0C}.
            // An odd number of digits, or any non-hex pair such as a 0x prefix, returns null.
            string text = hex.Replace(":", "").Replace("-", "").Replace(" ", "");
            if (text.Length % 2 != 0)
            {
                return null;
            }
            byte[] result = new byte[text.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                if (!byte.TryParse(text.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out result[i]))
                {
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// B35 模块帧：类型字节 0、两字节长度（高位在前），再是两字节子命令和数据。
        /// 外层再由 GenCommand 以 0x67 发给 BMS 转发。
        /// </summary>
        public byte[] GenB35CMD(byte[] data, int cmd)
        {
            // A null payload is sent as empty.
            data = data ?? new byte[0];
            // The length counts the two subcommand bytes plus the data, but not the type and
            // length bytes. 3 data bytes with cmd 0x0102 give {0x00, 0x00, 0x05, 0x01, 0x02, d0,
            // d1, d2}.
            int length = data.Length + 2;
            byte[] result = new byte[3 + length];
            result[0] = 0x00;
            // Length and cmd are written big-endian as their low 16 bits.
            result[1] = (byte)(length >> 8);
            result[2] = (byte)length;
            result[3] = (byte)(cmd >> 8);
            result[4] = (byte)cmd;
            Array.Copy(data, 0, result, 5, data.Length);
            return result;
        }
        #endregion
    }
}
