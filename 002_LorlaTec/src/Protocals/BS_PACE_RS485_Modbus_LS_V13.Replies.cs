/*
 * Parses a battery pack's analog-data reply into a PACKAnalog holding one record per pack.
 * SumPackAnalog reads big-endian fields in sequence from the payload after a two-byte header. One
 * running index is shared across all packs, so each field's position depends on the
 * variable-length cell and temperature lists before it. Capacity fields are scaled by 10, and SOC
 * and SOH are computed from the parsed capacities instead of being read from the reply.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using System;


namespace LorlaTec.Protocals
{
#pragma warning disable CA1416 // Validate platform compatibility
    /// <summary>
    /// BS PACE/RS485 Modbus LS 工程修改版
    /// 1. 电池包模拟量数据解析中，容量数据都需要乘以10进行单位转换
    /// </summary>
    public partial class BS_PACE_RS485_Modbus_LS_V13 : RS485Protocal
    {
        /// <summary>
        /// When _isFF is set, bytes[1] holds the pack count; otherwise exactly one pack is parsed.
        /// Returns null for more than 16 packs or when any read inside the pack data runs past the
        /// payload.
        /// </summary>
        private PACKAnalog SumPackAnalog(byte[] bytes, bool _isFF, int infoLen)
        {
            int count = 1;
            if (_isFF)
            {
                // A count of 0 is raised to 1, so at least one pack slot is always allocated.
                count = bytes[1];
                if (count < 1)
                    count = 1;
                if (count > 16)//最多只支持16组
                    return null;
            }
            PACKAnalogData[] packAnalogData = new PACKAnalogData[count];

            // Drops the two header bytes; every offset below is relative to infoBytes.
            byte[] infoBytes = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, infoBytes, 0, infoBytes.Length);
            // index is not reset per pack, so pack i starts right where pack i-1 ended.
            int index = 0;
            for (int i = 0; i < count; i++)
            {
                int lIndex = _isFF ? i : 0;
                // With infoLen of 4 or less nothing is parsed, and the returned array holds only
                // null entries.
                if (infoLen > 4)
                {
                    try
                    {
                        // A count byte is followed by that many two-byte big-endian cell voltages,
                        // e.g. 0x0C 0xE4 gives 3300.
                        int len = infoBytes[index++];//一共有多少组电压
                        packAnalogData[lIndex] = new PACKAnalogData();
                        packAnalogData[lIndex].BatteryNum = len;
                        packAnalogData[lIndex].SingleBatteryVoltages = new double[len];
                        for (int j = 0; j < len; j++)
                        {
                            int val = (infoBytes[index++] << 8) + infoBytes[index++];

                            packAnalogData[lIndex].SingleBatteryVoltages[j] = (val);
                        }

                        len = infoBytes[index++];//一个有多少组温度
                        packAnalogData[lIndex].TemperatureNum = len;
                        packAnalogData[lIndex].Temperatures = new ushort[len];//直接解析；不需要转换
                        for (int j = 0; j < len; j++)
                        {
                            ushort val = (ushort)((infoBytes[index++] << 8) + infoBytes[index++]);
                            packAnalogData[lIndex].Temperatures[j] = val;
                        }
                        // The cast to short makes current signed, so 0xFF 0x38 reads as -200.
                        short packCurrent = (short)((infoBytes[index++] << 8) + infoBytes[index++]);
                        packAnalogData[lIndex].PackCurrent = packCurrent;
                        ushort packAllVol = (ushort)((infoBytes[index++] << 8) + infoBytes[index++]);
                        packAnalogData[lIndex].PackAllVoltage = packAllVol;

                        // The raw value is scaled tenfold, so 500 is stored as 5000.
                        int packRemainingCapacity = (ushort)((infoBytes[index++] << 8) + infoBytes[index++]);
                        packRemainingCapacity *= 10;
                        packAnalogData[lIndex].PackRemainingCapacity = packRemainingCapacity;
                        // Skips one byte, so the full-capacity field is read from the two bytes
                        // after it.
                        index++;//错位了，拼接错了不能用，所以这里应该去掉一个

                        int packFullyCapacity = (ushort)((infoBytes[index++] << 8) + infoBytes[index++]);
                        packFullyCapacity *= 10;
                        packAnalogData[lIndex].PackFullyCapacity = packFullyCapacity;
                        ushort cycles = (ushort)((infoBytes[index++] << 8) + infoBytes[index++]);
                        packAnalogData[lIndex].Cycles = (cycles);

                        double packDesignCapacity = (infoBytes[index++] << 8) + infoBytes[index++];
                        packDesignCapacity *= 10;
                        packAnalogData[lIndex].PackDesignCapacity = packDesignCapacity;

                        ushort averageCellTemp = (ushort)((infoBytes[index++] << 8) + infoBytes[index++]);
                        packAnalogData[lIndex].AverageCellTemp = averageCellTemp;

                        // Each of these totals is four bytes, most significant first.
                        double totalChargeCapacity = (infoBytes[index++] << 24) + (infoBytes[index++] << 16) + (infoBytes[index++] << 8) + infoBytes[index++];
                        packAnalogData[lIndex].TotalChargeCapacity = totalChargeCapacity;
                        double totalChargeElectronic = (infoBytes[index++] << 24) + (infoBytes[index++] << 16) + (infoBytes[index++] << 8) + infoBytes[index++];
                        packAnalogData[lIndex].TotalChargeElectronic = totalChargeElectronic;
                        double totalDischargeCapacity = (infoBytes[index++] << 24) + (infoBytes[index++] << 16) + (infoBytes[index++] << 8) + infoBytes[index++];
                        packAnalogData[lIndex].TotalDischargeCapacity = totalDischargeCapacity;
                        // All 32 bits of this total are kept, so 0x00012345 is stored as
                        // 0x00012345.
                        double totalDischargeElectronic = (infoBytes[index++] << 24) + (infoBytes[index++] << 16) + (infoBytes[index++] << 8) + infoBytes[index++];
                        packAnalogData[lIndex].TotalDischargeElectronic = totalDischargeElectronic;

                        //计算SOC
                        double soc = ((double)(packRemainingCapacity) / (double)packFullyCapacity) * 100.0;
                        if (soc > 100) soc = 100;
                        packAnalogData[lIndex].SOC = (ushort)Math.Round(soc, 0);

                        //计算SOH = ( FCC / DC ) * 100  
                        //充电循环<10的时候，SOH一直显示为100%，而充电循环大于10的时候，就能通过FCC/DC计算出SOH。

                        double soh = 0;
                        // With a design capacity of 0, SOH stays 0.
                        if (packDesignCapacity != 0)
                        {
                            // Full 9500 over design 10000 gives 95, but with fewer than 10 cycles
                            // the value is forced to 100.
                            soh = ((double)packFullyCapacity / (double)packDesignCapacity) * 100.0;
                            if (cycles < 10)
                            {
                                soh = 100;
                            }

                            if (soh < 0)
                                soh = 0;
                            if (soh > 100)
                                soh = 100;
                        }
                        packAnalogData[lIndex].SOH = (ushort)Math.Round(soh, 0);

                        
                    }
                    catch (Exception)
                    {
                        // Any out-of-range read lands here, discarding packs already parsed and
                        // returning null for the whole reply.
                        return null;
                    }

                }
            }
            // pkCount reports the adjusted count, even when entries were left null because infoLen
            // was too small.
            return new PACKAnalog() { pkCount = count, packs = packAnalogData };

        }
    }
#pragma warning restore CA1416 // Validate platform compatibility
}
