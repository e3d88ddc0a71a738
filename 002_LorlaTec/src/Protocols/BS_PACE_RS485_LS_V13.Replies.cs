/*
 * Decodes a battery-analog reply into a PACKAnalog holding one PACKAnalogData per pack.
 * SumPackAnalog reads the pack count from the second byte when the reply covers several packs. It
 * then walks the bytes after the first two with one running cursor, reading every multi-byte field
 * high byte first, scaling the capacity fields and deriving SOC and SOH from them. A failed read,
 * such as one past the end of the buffer, turns the whole result into null.
 */
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using System;

namespace LorlaTec.Protocols
{
    public partial class BS_PACE_RS485_LS_V13 : RS485Protocal
    {
        /// <summary>
        /// Returns null when _isFF gives more than 16 packs or any read throws; when infoLen is 4
        /// or less, a result is still returned but every pack entry stays null.
        /// </summary>
        private PACKAnalog SumPackAnalog(byte[] bytes, bool _isFF, int infoLen)
        {
            int packCount = 1;
            if (_isFF)
            {
                // Byte 1 holds the pack count only in the multi-pack form; a count of zero is
                // raised to 1, so one pack is still parsed.
                packCount = bytes[1];
                if (packCount < 1)
                {
                    packCount = 1;
                }
                if (packCount > 16)
                {
                    return null;
                }
            }
            PACKAnalogData[] packData = new PACKAnalogData[packCount];


            // Parsing starts at byte 2 in both forms, and the first byte is never read here.
            byte[] allbytes = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, allbytes, 0, allbytes.Length);

            // The cursor carries on from one pack into the next, so the packs must lie back to
            // back in index order.
            int i = 0;
            for (int packIndex = 0; packIndex < packCount; packIndex++)
            {
                int tempIndex = _isFF ? packIndex : 0;

                if (infoLen  > 4)
                {
                    try
                    {
                        int BatteryNum = allbytes[i++];
                        packData[tempIndex] = new PACKAnalogData()
                        {
                            BatteryNum = BatteryNum,
                            SingleBatteryVoltages = new double[BatteryNum]

                        };
                        for (int j = 0; j < BatteryNum; j++)
                        {
                            // C# evaluates operands left to right, so the first i++ reads the high
                            // byte: 0x0C then 0x80 gives 3200.
                            UInt16 value = (UInt16)((allbytes[i++] << 8) + allbytes[i++]);
                            packData[tempIndex].SingleBatteryVoltages[j] = (value);
                        }

                        int TemperatureNum = allbytes[i++];
                        packData[tempIndex].TemperatureNum = TemperatureNum;
                        packData[tempIndex].Temperatures = new UInt16[TemperatureNum];
                        for (int j = 0; j < TemperatureNum; j++)
                        {
                            UInt16 value = (UInt16)((allbytes[i++] << 8) + allbytes[i++]);
                            packData[tempIndex].Temperatures[j] = (value);
                        }


                        // The cast to Int16 makes the current signed, so 0xFF 0x9C reads as -100.
                        Int16 PackCurrent = (Int16)((allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].PackCurrent = PackCurrent;

                        UInt16 PackAllVoltage = (UInt16)((allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].PackAllVoltage = PackAllVoltage;

                        int PackRemainingCapacity = (UInt16)((allbytes[i++] << 8) + allbytes[i++]);
                        // The raw capacity is multiplied by ten: 0x01 0xF4 is 500 and becomes
                        // 5000.
                        PackRemainingCapacity *= 10;
                        packData[tempIndex].PackRemainingCapacity = PackRemainingCapacity;
                        // The one byte between remaining and full capacity is skipped and not
                        // stored.
                        i++;
                        int PackFullyCapacity = (UInt16)((allbytes[i++] << 8) + allbytes[i++]);
                        PackFullyCapacity = PackFullyCapacity * 10;
                        packData[tempIndex].PackFullyCapacity = PackFullyCapacity;

                        UInt16 Cycles = (UInt16)((allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].Cycles = Cycles;

                        double PackDesignCapacity = (allbytes[i++] << 8) + allbytes[i++];
                        PackDesignCapacity = PackDesignCapacity * 10;
                        packData[tempIndex].PackDesignCapacity = PackDesignCapacity;

                        UInt16 AverageCellTemp = (UInt16)((allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].AverageCellTemp = AverageCellTemp;

                        // These four-byte totals are also big-endian, built from four shifted
                        // bytes.
                        double TotalChargeCapacity = (double)((allbytes[i++] << 24) + (allbytes[i++] << 16) + (allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].TotalChargeCapacity = TotalChargeCapacity;

                        double TotalChargeElectronic = (double)((allbytes[i++] << 24) + (allbytes[i++] << 16) + (allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].TotalChargeElectronic = TotalChargeElectronic;

                        double TotalDischargeCapacity = (double)((allbytes[i++] << 24) + (allbytes[i++] << 16) + (allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].TotalDischargeCapacity = TotalDischargeCapacity;

                        UInt32 TotalDischargeElectronic = (UInt32)((allbytes[i++] << 24) + (allbytes[i++] << 16) + (allbytes[i++] << 8) + allbytes[i++]);
                        packData[tempIndex].TotalDischargeElectronic = TotalDischargeElectronic;


                        // With remaining 5000 and full 10000 this gives 50; any result above 100
                        // is capped.
                        double soc = (double)PackRemainingCapacity / (double)PackFullyCapacity * 100;
                        if (soc > 100)
                        {
                            soc = 100;
                        }

                        packData[tempIndex].SOC = (UInt16)Math.Round(soc, 0);

                        double soh = 0;
                        // SOH stays 0 when the design capacity is zero, so no division by it takes
                        // place.
                        if (PackDesignCapacity != 0)
                        {
                            soh = ((double)PackFullyCapacity / PackDesignCapacity) * 100;
                            // Packs under 10 cycles report 100 whatever the ratio, and the 0 to
                            // 100 clamp follows; otherwise full 9000 over design 10000 gives 90.
                            if (Cycles < 10)
                            {
                                soh = 100;
                            }

                            if (soh < 0)
                            {
                                soh = 0;
                            }

                            if (soh > 100)
                            {
                                soh = 100;
                            }
                        }

                        packData[tempIndex].SOH = (UInt16)Math.Round(soh, 0);


                    }
                    catch (Exception)
                    {
                        // Any exception, such as an index beyond the buffer on a short reply,
                        // discards every pack parsed so far.
                        return null;
                    }
                }
            }
            return new PACKAnalog()
            {
                pkCount = packCount,
                packs = packData,

            };
        }
    }

}
