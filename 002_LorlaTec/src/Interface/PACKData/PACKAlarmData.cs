using System.Collections.Generic;

namespace LorlaTec.Interface.PACKData
{
    /// <summary>
    /// PACK告警数据信息（0x44 应答中一个 PACK 的部分）
    /// </summary>
    public class PACKAlarmData
    {
        /// <summary>
        /// 电池节数
        /// </summary>
        public int BatteryNum;

        /// <summary>
        /// 单体告警，每节一个
        /// </summary>
        public AlarmEnum[] SingleBatteryAlarms;

        /// <summary>
        /// 温度个数
        /// </summary>
        public int TemperatureNum;

        /// <summary>
        /// 温度告警，每个温度一个
        /// </summary>
        public AlarmEnum[] TemperatureAlarms;

        /// <summary>
        /// 充电电流告警
        /// </summary>
        public AlarmEnum PACKChargeCurrent;

        /// <summary>
        /// 总电压告警
        /// </summary>
        public AlarmEnum PACKAllVoltage;

        /// <summary>
        /// 放电电流告警
        /// </summary>
        public AlarmEnum PACKDisChargeCurrent;

        /// <summary>
        /// 三个告警值之后的全部状态字节，按收到的顺序；下面的各状态字段是其中固定位置的字节。
        /// </summary>
        public byte[] AlarmStates = new byte[0];

        /// <summary>保护状态1（AlarmStates[0]）</summary>
        public byte ProtectStates1;
        /// <summary>保护状态2，bit7 满充（AlarmStates[1]）</summary>
        public byte ProtectStates2;
        /// <summary>指令状态：bit0 限流、bit1 充电MOS、bit2 放电MOS、bit5 AC 输入、bit7 加热（AlarmStates[2]）</summary>
        public byte InstructionsStates;
        /// <summary>控制状态：bit0 蜂鸣、bit3 限流档位、bit4 限流禁用、bit5 LED 告警禁用（AlarmStates[3]）</summary>
        public byte ControlStates;
        /// <summary>故障状态（AlarmStates[4]）</summary>
        public byte ErrStates;
        /// <summary>均衡状态，第 1~8 节、9~16 节，32 节时还有 17~24、25~32 节</summary>
        public byte EqualisationStates1;
        public byte EqualisationStates2;
        public byte EqualisationStates3;
        public byte EqualisationStates4;
        /// <summary>告警状态1、2（均衡之后）</summary>
        public byte AlarmStates1;
        public byte AlarmStates2;
        /// <summary>故障状态2</summary>
        public byte ErrStates2;
        /// <summary>保护状态3</summary>
        public byte ProtectStates3;
        /// <summary>主动均衡状态</summary>
        public byte ActiveEqualisationStates1;
        public byte ActiveEqualisationStates2;
        public byte ActiveEqualisationStates3;
        public byte ActiveEqualisationStates4;
        /// <summary>故障状态3</summary>
        public byte ErrStates3;
        /// <summary>DM 模块参数（GPS、SIM、网络、信号、升级状态），格式未给出，PACKAlarms 不解析，为 null</summary>
        public DMParameter DMPara;
        /// <summary>20 串均衡状态，每节一个，格式未给出，PACKAlarms 不解析，为 null</summary>
        public List<bool?> BalanceStatus_20S;
    }
}
