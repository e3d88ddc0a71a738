/*
 * Turns one alarm reply into an array of PACKAlarmData. Every public constructor either chains to
 * another constructor or calls Parse with a cell limit and an equalisation byte count. Parse walks
 * each pack's fixed fields, and SetStates then splits the leftover bytes into named state bytes.
 * The only state kept is pkCount and packs, which Parse overwrites.
 */
using LorlaTec.Interface.PACKData;
using System;

namespace LorlaTec.Interface
{
    /// <summary>
    /// 解析告警应答（0x44）。头两个字节与 PACKAnalog 相同（数据标志、PACK 数），每个 PACK 依次为：
    /// 电芯数 M、M 个单体告警、温度数 N、N 个温度告警、充电电流、总电压、放电电流告警，
    /// 然后是状态字节：保护1、保护2、指令、控制、故障、均衡（两个，按 maxCells 时每 8 节一个）、告警1、告警2、故障2、保护3、
    /// 主动均衡 1~4、故障3。状态字节可以不全，缺的保持 0。解析出错时已解析的保留，调用方检查 packs 和其中的 null。
    /// </summary>
    public class PACKAlarms
    {
        /// <summary>
        /// Number of packs Parse settled on; when it returns early for a count above 32, this keeps
        /// that count while packs stays null.
        /// </summary>
        public int pkCount;
        public PACKAlarmData[] packs;

        public PACKAlarms()
        {
        }

        /// <summary>
        /// 单个 PACK。
        /// </summary>
        public PACKAlarms(byte[] bytes, byte adr, int infoLen) : this(bytes, false, adr, infoLen)
        {
        }

        /// <summary>
        /// 单个 PACK，电芯数超过 maxCells 视为错误帧；均衡状态按 maxCells 每 8 节一个字节。
        /// </summary>
        public PACKAlarms(byte[] bytes, byte adr, int infoLen, int maxCells)
        {
            // Example: maxCells 24 gives (24 + 7) / 8 = 3 equalisation bytes, and 16 gives 2.
            Parse(bytes, false, infoLen, maxCells, (maxCells + 7) / 8);
        }

        /// <summary>
        /// _isFF 时 bytes[1] 为 PACK 数，各 PACK 平分数据区；否则一个 PACK。电芯数超过 32 为错误帧，均衡状态两个字节。
        /// </summary>
        public PACKAlarms(byte[] bytes, bool _isFF, byte adr, int infoLen)
        {
            Parse(bytes, _isFF, infoLen, 32, 2);
        }

        /// <summary>
        /// DM 板的告警应答（DM_PACE_RS485_V15、DM_PACE_RS485_V15_1、EM_PACE_RS485_NS_V16 传 left: true）：按上面的格式解析。
        /// 模块参数 DMPara 和 20 串均衡块 BalanceStatus_20S 的字节格式代码中没有给出，不解析，保持 null。
        /// </summary>
        public PACKAlarms(byte[] bytes, bool _isFF, byte adr, int infoLen, bool left) : this(bytes, _isFF, adr, infoLen)
        {
        }

        private void Parse(byte[] bytes, bool isFF, int infoLen, int maxCells, int equalisationBytes)
        {
            pkCount = 1;
            if (isFF)
            {
                // Only the multi-pack form reads bytes[1]; otherwise the count is fixed at 1 and
                // bytes[1] is skipped along with bytes[0].
                pkCount = bytes[1];
                // 0 按 1 个处理，超过 32 个为错误帧，packs 保持 null。
                if (pkCount < 1)
                {
                    pkCount = 1;
                }
                if (pkCount > 32)
                {
                    return;
                }
            }
            packs = new PACKAlarmData[pkCount];
            // Drops the two header bytes; bytes must hold at least two, since this runs before the
            // try.
            byte[] BinForm20 = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, BinForm20, 0, BinForm20.Length);
            // Integer division: 101 data bytes over 2 packs give r_len 50, and the last byte
            // belongs to no pack.
            int r_len = BinForm20.Length / pkCount;
            // With infoLen 4 or less, no pack is read and packs stays an array of nulls.
            for (int i = 0; i < pkCount && infoLen > 4; i++)
            {
                // 多个 PACK 时每个占 r_len 字节，状态字节读到本 PACK 的末尾为止。
                int m = i * r_len;
                int end = pkCount == 1 ? BinForm20.Length : m + r_len;
                try
                {
                    // A pack whose cell count exceeds maxCells ends the whole parse, as a read
                    // past the end does once it throws and is caught below.
                    int num = BinForm20[m++];
                    if (num > maxCells)
                    {
                        return;
                    }
                    PACKAlarmData data = new PACKAlarmData();
                    data.BatteryNum = num;
                    data.SingleBatteryAlarms = new AlarmEnum[num];
                    for (int j = 0; j < num; j++)
                    {
                        data.SingleBatteryAlarms[j] = ToAlarm(BinForm20[m++]);
                    }
                    int numTemp = BinForm20[m++];
                    data.TemperatureNum = numTemp;
                    data.TemperatureAlarms = new AlarmEnum[numTemp];
                    for (int j = 0; j < numTemp; j++)
                    {
                        data.TemperatureAlarms[j] = ToAlarm(BinForm20[m++]);
                    }
                    data.PACKChargeCurrent = ToAlarm(BinForm20[m++]);
                    data.PACKAllVoltage = ToAlarm(BinForm20[m++]);
                    data.PACKDisChargeCurrent = ToAlarm(BinForm20[m++]);

                    // Math.Max keeps the length at 0 when a pack's fixed fields already ran past
                    // end; SetStates then gives 0 for every state.
                    data.AlarmStates = new byte[Math.Max(0, end - m)];
                    Array.Copy(BinForm20, m, data.AlarmStates, 0, data.AlarmStates.Length);
                    SetStates(data, equalisationBytes);
                    packs[i] = data;
                }
                catch (Exception)
                {
                    // 错误帧：之后的 PACK 保持 null，之前的保留。
                    break;
                }
            }
        }

        /// <summary>
        /// 0~2 对应 AlarmEnum，其他值为 OtherErr。
        /// </summary>
        private static AlarmEnum ToAlarm(byte value)
        {
            // Example: 1 casts to AlarmEnum value 1, and 7 maps to OtherErr.
            return value <= 2 ? (AlarmEnum)value : AlarmEnum.OtherErr;
        }

        private static void SetStates(PACKAlarmData data, int equalisationBytes)
        {
            byte[] s = data.AlarmStates;
            int k = 0;
            // Next returns 0 once the state bytes run out, so a short reply leaves the later
            // fields 0 instead of throwing.
            byte Next() => k < s.Length ? s[k++] : (byte)0;
            data.ProtectStates1 = Next();
            data.ProtectStates2 = Next();
            data.InstructionsStates = Next();
            data.ControlStates = Next();
            data.ErrStates = Next();
            byte[] equalisation = new byte[4];
            // With 2 equalisation bytes, AlarmStates[5] and [6] fill states 1 and 2, states 3 and
            // 4 stay 0, and AlarmStates1 comes from AlarmStates[7]; with 3 bytes it comes from
            // [8].
            for (int j = 0; j < equalisationBytes && j < 4; j++)
            {
                equalisation[j] = Next();
            }
            data.EqualisationStates1 = equalisation[0];
            data.EqualisationStates2 = equalisation[1];
            data.EqualisationStates3 = equalisation[2];
            data.EqualisationStates4 = equalisation[3];
            data.AlarmStates1 = Next();
            data.AlarmStates2 = Next();
            data.ErrStates2 = Next();
            data.ProtectStates3 = Next();
            data.ActiveEqualisationStates1 = Next();
            data.ActiveEqualisationStates2 = Next();
            data.ActiveEqualisationStates3 = Next();
            data.ActiveEqualisationStates4 = Next();
            data.ErrStates3 = Next();
        }
    }
}
