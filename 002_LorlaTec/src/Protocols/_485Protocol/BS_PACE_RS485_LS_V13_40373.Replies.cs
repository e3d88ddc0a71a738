/*
 * Decodes a battery pack analog reply into a PACKAnalog with one PACKAnalogData per pack. When the
 * multi-pack flag is set, the pack count comes from the second byte. The bytes after the first two
 * are then read big-endian with one running offset, so the pack blocks follow one another. SOC and
 * SOH percentages are derived from the decoded capacities, and a block cut short makes the call
 * return null.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using System;
using System.Reflection.Emit;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// 040373-BS-Pack 专用 
    /// </summary>
    public partial class BS_PACE_RS485_LS_V13_40373:RS485Protocal
    {
        /// <summary>
        /// Returns null when the count byte exceeds 16. When infoLen is 4 or less nothing is
        /// parsed, and every entry in packs stays null.
        /// </summary>
        private PACKAnalog SumPackAnalog(byte[] bytes, bool _isFF, int infoLen)
        {
            int cnt = 1;
            if (_isFF)
            {
                // A count of zero is read as one pack.
                cnt = bytes[1];
                if (cnt < 1) cnt = 1;
                if (cnt > 16) return null;
            }
            var packs = new PACKAnalogData[cnt];
            // Parsing starts at the third byte, after the two header bytes.
            byte[] revData = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, revData, 0, revData.Length);
            // The offset is not reset per pack: each block begins where the previous one ended.
            int offset = 0;
            for (int i = 0; i < cnt; i++)
            {
                int pnum = _isFF ? i : 0;
                if (infoLen > 4)
                {
                    try
                    {
                        var cellNum = revData[offset++];
                        packs[pnum] = new PACKAnalogData();
                        packs[pnum].BatteryNum = cellNum;
                        packs[pnum].SingleBatteryVoltages = new double[cellNum];
                        for (int j = 0; j < cellNum; j++)
                        {
                            // C# evaluates operands left to right, so the high byte is read first;
                            // for example 0x0C 0xE4 gives 3300.
                            var vol = (ushort)((revData[offset++] << 8) + revData[offset++]);
                            packs[pnum].SingleBatteryVoltages[j] = vol;
                        }

                        // After the cells come a temperature count with 2 bytes per sensor, then a
                        // fixed 31-byte block of pack fields.
                        var tnum = revData[offset++];
                        packs[pnum].TemperatureNum = tnum;
                        packs[pnum].Temperatures = new ushort[tnum];
                        for (int j = 0; j < tnum; j++)
                        {
                            var t = (ushort)((revData[offset++] << 8) + revData[offset++]);
                            packs[pnum].Temperatures[j] = t;
                        }
                        //40373 是有符号整数
                        short packCurrent = (short)((revData[offset++] << 8) + revData[offset++]);
                        // The signed cast keeps the direction: bytes 0xFF 0xF6 give -10.
                        packs[pnum].PackCurrent = packCurrent;
                        //第12至13個byte => Pack voltage

                        var packAllVoltage = (ushort)((revData[offset++] << 8) + revData[offset++]);

                        packs[pnum].PackAllVoltage = packAllVoltage;

                        //第14至15個byte => 剩餘容量
                        int packRemainingCapacity = (ushort)((revData[offset++] << 8) + revData[offset++]);
                        //缓冲
                        packRemainingCapacity = packRemainingCapacity * 10;
                        // Full and design capacity are scaled by ten the same way, so the SOC and
                        // SOH ratios are unchanged. The byte after this field is skipped.
                        packs[pnum].PackRemainingCapacity = packRemainingCapacity;
                        //第16個byte =>缓存
                        offset++;
                        //第17至18個byte => 總容量
                        int packFullyCapacity = (ushort)((revData[offset++] << 8) + revData[offset++]);
                        //缓冲:为了兼容小数
                        packFullyCapacity = packFullyCapacity * 10;
                        packs[pnum].PackFullyCapacity = packFullyCapacity;
                        //第19至20個byte => 循環次數
                        var cycles = (ushort)((revData[offset++] << 8) + revData[offset++]);
                        packs[pnum].Cycles = cycles;
                        //第21-22BYTE=》设计容量
                        double packDesignCapacity =(double)((revData[offset++] << 8) + revData[offset++]);
                        //缓冲:为了兼容小数
                        packDesignCapacity = (packDesignCapacity*10);
                        packs[pnum].PackDesignCapacity = packDesignCapacity;
                        //第23至24個byte => 平均溫度
                        var avgTemp = (ushort)((revData[offset++] << 8) + revData[offset++]);
                        packs[pnum].AverageCellTemp = avgTemp;
                        //第25至28個byte => 充电累计容量
                        double totalChargeCapacity = (revData[offset++] << 24) + (revData[offset++] << 16) + 
                            (revData[offset++] << 8) + revData[offset++];
                        // Four bytes, most significant first; the three totals below use the same
                        // layout.
                        packs[pnum].TotalChargeCapacity = totalChargeCapacity;
                        //第29至32個byte => 充电累计电量
                        double totalChargeElectronic = (revData[offset++] << 24) + (revData[offset++] << 16) +
                            (revData[offset++] << 8) + revData[offset++];
                        packs[pnum].TotalChargeElectronic = totalChargeElectronic;

                        //第33至36個byte => 放电累计容量
                        double totalDischargeCapacity = (revData[offset++] << 24) + (revData[offset++] << 16) +
                            (revData[offset++] << 8) + revData[offset++];
                        packs[pnum].TotalDischargeCapacity = totalDischargeCapacity;

                        //第37至40個byte => 放电累计电量
                        double totalDischargeElectronic = (revData[offset++] << 24) + (revData[offset++] << 16) +
                            (revData[offset++] << 8) + revData[offset++];
                        packs[pnum].TotalDischargeElectronic = totalDischargeElectronic;

                        //SOC = 剩餘容量 / 總容量 （SOC是一個百分比，要乘100）

                        double soc = (double)packRemainingCapacity / (double)packFullyCapacity * 100;
                        // For example, remaining raw 5000 and full raw 10000 give 50000 / 100000 *
                        // 100 = 50; a remaining value above full is capped at 100.
                        if (soc > 100) soc = 100;
                        packs[pnum].SOC = (ushort)Math.Round(soc,0);

                        //SOH = 總容量 / 設計容量 （SOH是一個百分比，要乘100）
                        double soh = 0;
                        // A design capacity of zero leaves SOH at 0 instead of dividing by it.
                        if (packDesignCapacity != 0)
                        {
                            soh = packFullyCapacity / packDesignCapacity * 100;
                            // Under 10 cycles SOH is forced to 100. Otherwise, full raw 9500 over
                            // design raw 10000 gives 95, which is then clamped into 0..100.
                            if (cycles < 10) soh = 100;
                            if (soh < 0)
                                soh = 0;
                            if (soh > 100)
                                soh = 100;
                        }                    
                        packs[pnum].SOH = (ushort)Math.Round(soh,0);
                    }
                    catch (Exception)
                    {
                        // A payload shorter than its declared counts lands here through an
                        // out-of-range index, so the caller gets null rather than partly filled
                        // packs.
                        return null;
                    }

                }

            }
            // pkCount is the adjusted count, so a zero count byte is reported as 1.
            return new PACKAnalog() { pkCount = cnt, packs = packs };
        }
    }
}
