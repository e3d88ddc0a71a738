/*
 * Decodes a reply frame into a PACKAnalog summary holding one PACKAnalogData per battery pack.
 * After a two-byte header, a single cursor walks the payload pack by pack, so each pack starts
 * where the previous one ended. Multi-byte fields are big-endian, three capacities are scaled by
 * ten, and SOC and SOH are derived from the capacities. A pack count above 16 or any read past the
 * payload yields null.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using System;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_RS485_LS_V14_40373 : RS485Protocal
    {
        /// <summary>
        /// 汇总
        /// </summary>
        private PACKAnalog SumPackAnalog(byte[] bytes, bool _isFF, int infoLen)
        {
            // Without the FF form the reply is treated as a single pack.
            int packsNum = 1;
            if (_isFF)
            {
                // In the FF form the second header byte carries the pack count; a value of 0 is
                // raised to 1.
                packsNum = bytes[1];
                if (packsNum < 1)
                {
                    packsNum = 1;
                }
                if (packsNum > 16)
                {
                    return null;
                }
            }
            PACKAnalogData[] packAnalogDatas = new PACKAnalogData[packsNum];
            // The caller must pass at least two bytes, because this copy sits outside the try and
            // its length would otherwise be negative; the two header bytes are dropped so that
            // data[0] is the first pack's cell count.
            byte[] data = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, data, 0, data.Length);
            // The cursor n is never reset between packs, so a miscounted field shifts every later
            // pack.
            int n = 0;
            for (int packIndex = 0; packIndex < packsNum; packIndex++)
            {
                int index = _isFF ? packIndex : 0;
                // When infoLen is 4 or less, nothing is parsed and the array entries stay null.
                if (infoLen > 4)
                {
                    try
                    {
                        //单体电压数
                        int BatteryNum = data[n++];
                        packAnalogDatas[index] = new PACKAnalogData
                        {
                            BatteryNum = BatteryNum,
                            SingleBatteryVoltages = new double[BatteryNum]
                        };

                        for (int bat = 0; bat < BatteryNum; bat++)
                        {
                            // Each cell voltage is two bytes, high byte first: 0x0C 0xE4 gives
                            // 3300.
                            int BatteryVoltage = (data[n++] << 8) + data[n++];
                            packAnalogDatas[index].SingleBatteryVoltages[bat] = BatteryVoltage;
                        }
                        int TemperatureNum = data[n++];//温度节点
                        packAnalogDatas[index].TemperatureNum = TemperatureNum;
                        packAnalogDatas[index].Temperatures = new ushort[TemperatureNum];
                        for (int tem = 0; tem < TemperatureNum; tem++)
                        {
                            ushort Temperature = (ushort)((data[n++] << 8) + data[n++]);
                            packAnalogDatas[index].Temperatures[tem] = Temperature;
                        }
                        // The current is cast to short, so 0xFF 0x9C reads as -100.
                        short PackCurrent = (short)((data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].PackCurrent = PackCurrent;

                        ushort PackVoltage = (ushort)((data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].PackAllVoltage = PackVoltage;

                        // Remaining, full and design capacities are multiplied by ten: a raw
                        // 0x1388 (5000) becomes 50000.
                        int PackRemainingCapacity = (ushort)((data[n++] << 8) + data[n++]);
                        PackRemainingCapacity *= 10;
                        packAnalogDatas[index].PackRemainingCapacity = PackRemainingCapacity;
                        // One byte between remaining and full capacity is skipped unread.
                        n++;
                        int PackFullyCapacity = (ushort)((data[n++] << 8) + data[n++]);
                        PackFullyCapacity *= 10;
                        packAnalogDatas[index].PackFullyCapacity = PackFullyCapacity;

                        ushort Cycles = (ushort)((data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].Cycles = Cycles;

                        double PackDesignCapacity = (data[n++] << 8) + data[n++];
                        PackDesignCapacity *= 10;
                        packAnalogDatas[index].PackDesignCapacity = PackDesignCapacity;

                        ushort AverageCellTemp = (ushort)((data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].AverageCellTemp = AverageCellTemp;

                        double TotalChargeCapacity = ((data[n++] << 24) + (data[n++] << 16) + (data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].TotalChargeCapacity = TotalChargeCapacity;

                        double TotalChargeElectronic = ((data[n++] << 24) + (data[n++] << 16) + (data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].TotalChargeElectronic = TotalChargeElectronic;

                        double TotalDischargeCapacity = ((data[n++] << 24) + (data[n++] << 16) + (data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].TotalDischargeCapacity = TotalDischargeCapacity;
                        // This 32-bit total is kept whole, like the other totals.
                        double TotalDischargeElectronic = ((data[n++] << 24) + (data[n++] << 16) + (data[n++] << 8) + data[n++]);
                        packAnalogDatas[index].TotalDischargeElectronic = TotalDischargeElectronic;

                        // With remaining 50000 and full 100000, soc is 50; any result above 100 is
                        // capped.
                        double soc = PackRemainingCapacity / (double)PackFullyCapacity * 100;
                        if (soc > 100)
                            soc = 100;
                        packAnalogDatas[index].SOC = (ushort)Math.Round(soc, 0);

                        double soh = 0;
                        if (PackDesignCapacity != 0)
                        {
                            // With full 95000 and design 100000, soh is 95, but fewer than 10
                            // cycles forces 100; a zero design capacity leaves soh at 0.
                            soh = PackFullyCapacity / PackDesignCapacity * 100;
                            if (Cycles < 10)
                                soh = 100;
                            if (soh < 0)
                                soh = 0;
                            if (soh > 100)
                                soh = 100;
                        }
                        packAnalogDatas[index].SOH = (ushort)Math.Round(soh, 0);
                    }
                    catch (Exception)
                    {
                        // Any read past the end of the payload discards every pack parsed so far.
                        return null;
                    }
                }
            }
            // pkCount is the count after the raise to 1, and it matches the array length.
            return new PACKAnalog
            {
                pkCount = packsNum,
                packs = packAnalogDatas
            };
        }
    }
}
