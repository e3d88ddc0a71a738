/*
 * Decodes a battery-pack analog reply into one PACKAnalog holding up to 16 packs, each with cell
 * voltages, temperatures, current, capacities, cycle count and lifetime charge and discharge
 * totals. Every multi-byte field is read big-endian through one running cursor over a single
 * contiguous buffer. SOC and SOH are then derived from the decoded capacities. A pack count over
 * 16, or any read past the end of the buffer, yields null instead of a partial result.
 */
using ModbusLibrary.ExtendMethod;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using LorlaTec.Solution.MellaFen;
using System;

namespace LorlaTec.Protocals;

public partial class BS_PACE_RS485_LS_V13 : RS485Protocal
{
    /// <summary>
    /// In FF mode the pack count comes from byte 1; otherwise exactly one pack is decoded.
    /// </summary>
    private PACKAnalog SumPackAnalog(byte[] bytes, bool _isFF, int infoLen)
    {
        int len = 1;
        if (_isFF)
        {
            len = bytes[1];
            // A zero count is raised to 1, so one pack is still read.
            if (len < 1)
            {
                len = 1;
            }
            if (len > 16)
            {
                return null;
            }
        }
        var packs = new LorlaTec.Interface.PACKData.PACKAnalogData[len];
        // Drops the first two bytes so the cursor starts at the first pack's cell count. The input
        // needs at least two bytes, because this line sits outside the try.
        byte[] new_bytes = new byte[bytes.Length - 2];
        Array.Copy(bytes, 2, new_bytes, 0, new_bytes.Length);
        // Shared cursor across all packs: each pack starts where the previous one ended.
        int index = 0;
        for (int i = 0; i < len; i++)
        {
            int index2 = _isFF ? i : 0;
            // When infoLen is 4 or less nothing is parsed, and every slot stays null while pkCount
            // still reports len.
            if (infoLen > 4)
            {
                try
                {
                    var batteryNum = (int)new_bytes[index++];
                    packs[index2] = new LorlaTec.Interface.PACKData.PACKAnalogData
                    {
                        BatteryNum = batteryNum,
                        SingleBatteryVoltages = new double[batteryNum]
                    };
                    for (int j = 0; j < batteryNum; j++)
                    {
                        // Big-endian word, for example bytes 0x0C,0xE4 give 3300.
                        ushort num9 = (ushort)((new_bytes[index++] << 8) + new_bytes[index++]);
                        packs[index2].SingleBatteryVoltages[j] = num9;
                    }
                    var num10 = (int)new_bytes[index++];
                    packs[index2].TemperatureNum = num10;
                    packs[index2].Temperatures = new ushort[num10];
                    for (int k = 0; k < num10; k++)
                    {
                        ushort num12 = (ushort)((new_bytes[index++] << 8) + new_bytes[index++]);
                        packs[index2].Temperatures[k] = num12;
                    }
                    // Read as signed, so bytes 0xFF,0x9C give -100.
                    var num13 = (short)((new_bytes[index++] << 8) + new_bytes[index++]);
                    packs[index2].PackCurrent = num13;
                    var num14 = (ushort)((new_bytes[index++] << 8) + new_bytes[index++]);
                    packs[index2].PackAllVoltage = num14;
                    int num15 = (ushort)((new_bytes[index++] << 8) + new_bytes[index++]);
                    // Remaining, full and design capacities are each scaled by 10 from the raw
                    // word.
                    num15 *= 10;
                    packs[index2].PackRemainingCapacity = num15;
                    // Skips one byte between remaining and full capacity without storing it.
                    index++;
                    int num16 = (ushort)((new_bytes[index++] << 8) + new_bytes[index++]);
                    num16 *= 10;
                    packs[index2].PackFullyCapacity = num16;
                    var num17 = (ushort)((new_bytes[index++] << 8) + new_bytes[index++]);
                    packs[index2].Cycles = num17;
                    double num18 = (new_bytes[index++] << 8) + new_bytes[index++];
                    num18 *= 10;
                    packs[index2].PackDesignCapacity = num18;
                    var num19 = (ushort)((new_bytes[index++] << 8) + new_bytes[index++]);
                    packs[index2].AverageCellTemp = num19;
                    double num20 = (new_bytes[index++] << 24) + (new_bytes[index++] << 16) + (new_bytes[index++] << 8) + new_bytes[index++];
                    packs[index2].TotalChargeCapacity = num20;
                    double num21 = (new_bytes[index++] << 24) + (new_bytes[index++] << 16) + (new_bytes[index++] << 8) + new_bytes[index++];
                    packs[index2].TotalChargeElectronic = num21;
                    double num22 = (new_bytes[index++] << 24) + (new_bytes[index++] << 16) + (new_bytes[index++] << 8) + new_bytes[index++];
                    packs[index2].TotalDischargeCapacity = num22;
                    // This 32-bit total is read in full, like the three totals above.
                    double num23 = (new_bytes[index++] << 24) + (new_bytes[index++] << 16) + (new_bytes[index++] << 8) + new_bytes[index++];
                    packs[index2].TotalDischargeElectronic = num23;

                    // For example raw remaining 500 and full 1000 become 5000 and 10000, giving
                    // SOC 50; results above 100 are capped.
                    var soc = ((double)num15 / (double)num16) * 100.0;
                    if (soc > 100.0)
                        soc = 100.0;
                    packs[index2].SOC = (ushort)Math.Round(soc, 0);

                    double soh = 0;
                    if (num18 != 0)
                    {
                        // Full over design capacity as a percentage, for example 9000 over 10000
                        // gives 90.
                        soh = (num16 / num18) * 100.0;
                        // Under 10 cycles SOH is forced to 100 before the 0 to 100 clamp.
                        if (num17 < 10)
                        {
                            soh = 100.0;
                        }
                        if (soh < 0.0)
                        {
                            soh = 0;
                        }
                        else if (soh > 100.0)
                        {
                            soh = 100.0;
                        }
                    }
                    packs[index2].SOH = (ushort)Math.Round(soh, 0);
                }
                catch (Exception)
                {
                    // Any out-of-range read discards every pack decoded so far, not just the
                    // failing one.
                    return null;
                }
            }
        }
        return new PACKAnalog
        {
            pkCount = len,
            packs = packs
        };
    }
}
