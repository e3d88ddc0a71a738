/*
 * Decodes an analog-data reply frame from a battery pack into a PACKAnalog that holds one
 * PACKAnalogData entry. After the first two bytes are dropped, a single running offset walks the
 * payload and reads big-endian fields in a fixed order. A mandatory block comes first: cell
 * voltages, temperatures, current, voltage, capacities, cycles and SOC. Optional trailing fields
 * follow, and each is read only when enough bytes remain for it. A malformed frame, such as one
 * with more than 32 cells or one cut short inside the mandatory block, yields a new empty
 * PACKAnalog instead of a partial one.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using System;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT047_XY_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Returns the decoded pack, or a new empty PACKAnalog on any failure. Parsing happens only
        /// when infoLen is above 4. The adr value picks the slot index, but that index comes out as
        /// 0 for every adr because only one pack is decoded.
        /// </summary>
        public PACKAnalog PACKAnalog(byte[] bytes, byte adr, int infoLen)
        {
            try
            {
                PACKAnalog pack = new PACKAnalog();

                // With a count of one, packs has a single slot and the outer loop runs once, so
                // both i and index are 0.
                pack.pkCount = 1;
                int slaveAdr = (int)bytes[1];//从地址

                pack.packs = new PACKData.PACKAnalogData[pack.pkCount];
                // The payload starts after the two header bytes. If bytes has fewer than two
                // elements, the array size is negative, which throws, and the outer catch returns
                // an empty result.
                byte[] datas = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, datas, 0, datas.Length);
                int packLen = datas.Length / pack.pkCount;
                int derive = 0;
                for (int i = 0; i < pack.pkCount; i++)
                {
                    int index = adr == 0xFF ? i : 0;
                    // The break at the end makes this loop run at most once, so it works as a
                    // check: when infoLen is 4 or less, nothing is parsed and packs[0] stays null.
                    while (infoLen > 4)
                    {
                        try
                        {
                            // derive is the only read cursor, and every read below advances it by
                            // the field's width, so reordering any read shifts all later fields.
                            int batCount = (int)datas[derive++];//单体数量
                            // A count above 32 discards the whole result, not just this pack.
                            if (batCount > 32)
                            {
                                return new PACKAnalog();
                            }
                            pack.packs[index] = new PACKData.PACKAnalogData();
                            pack.packs[index].BatteryNum = batCount;
                            pack.packs[index].SingleBatteryVoltages = new double[batCount];
                            for (int j = 0; j < batCount; j++)
                            {
                                // Each cell is two bytes, high byte first: 0x0C, 0xE4 gives 3300.
                                // The operands of | are evaluated left to right, so the first
                                // derive++ reads the high byte.
                                UInt16 cell = (UInt16)(datas[derive++] << 8 | datas[derive++]);
                                pack.packs[index].SingleBatteryVoltages[j] = cell;
                            }
                            int tempCount = (int)datas[derive++];//温度数量
                            pack.packs[index].TemperatureNum = tempCount;
                            pack.packs[index].Temperatures = new ushort[tempCount];
                            for (int j = 0; j < tempCount; j++)
                            {
                                UInt16 temp1 = (UInt16)(datas[derive++] << 8 | datas[derive++]);
                                pack.packs[index].Temperatures[j] = temp1;
                            }
                            // A byte shifted left by 24 is an int, so the four bytes form a signed
                            // 32-bit value: FF FF FF 9C gives -100, and a negative current carries
                            // into the double.
                            double current = datas[derive++] << 24 | datas[derive++] << 16 | datas[derive++] << 8 | datas[derive++];//PACK电流
                            pack.packs[index].PackCurrent = current;
                            UInt16 packVoltage = (UInt16)(datas[derive++] << 8 | datas[derive++]);//PACK总电压
                            pack.packs[index].PackAllVoltage = packVoltage;
                            // The raw value is scaled by 10, so bytes 0x00, 0x64 give 100, which
                            // is stored as 1000.
                            int remainCap = (UInt16)(datas[derive++] << 8 | datas[derive++]);
                            remainCap *= 10;
                            pack.packs[index].PackRemainingCapacity = remainCap;
                            // The byte between remaining and full capacity is skipped without
                            // being stored.
                            derive++;
                            int cap = (UInt16)(datas[derive++] << 8 | datas[derive++]);
                            cap *= 10;
                            pack.packs[index].PackFullyCapacity = cap;
                            UInt16 cycle = (UInt16)(datas[derive++] << 8 | datas[derive++]);
                            pack.packs[index].Cycles = cycle;
                            double designCap = (datas[derive++] << 8 | datas[derive++]);
                            designCap *= 10;
                            pack.packs[index].PackDesignCapacity = designCap;
                            // A SOC above 100 is clamped, so 0x7F is stored as 100.
                            var soc = datas[derive++];
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            UInt16 SOC = soc;
                            pack.packs[index].SOC = SOC;
                            // From here on, each field is read only if derive plus its width fits
                            // in the payload, so a short frame leaves the later properties at
                            // their defaults. Fields are taken by position: with three bytes left,
                            // both energy totals are skipped, and the bytes are read as SOH and
                            // independent voltage.
                            if (datas.Count() >= derive + 4)
                            {
                                UInt32 totalCHGEnergy = (UInt32)((datas[derive++] << 24) | (datas[derive++] << 16) | (datas[derive++] << 8) | datas[derive++]);
                                pack.packs[index].TotalCHGCapacity = totalCHGEnergy;
                            }
                            if (datas.Count() >= derive + 4)
                            {
                                UInt32 totalDSGEnergy = (UInt32)((datas[derive++] << 24) | (datas[derive++] << 16) | (datas[derive++] << 8) | datas[derive++]);
                                pack.packs[index].TotalDSGCapacity = totalDSGEnergy;
                            }
                            if (datas.Count() >= derive + 1)
                            {
                                var soh = 0.0;
                                byte sohByte = datas[derive++];
                                // The SOH byte is always consumed, but its value is used only when
                                // the design capacity is nonzero; otherwise SOH stays 0.
                                if (designCap != 0.0)
                                {
                                    soh = sohByte;
                                }

                                pack.packs[index].SOH = soh;
                            }
                            if (datas.Count() >= derive + 2)
                            {
                                UInt16 independentVolt = (UInt16)((datas[derive++] << 8 | datas[derive++]));
                                pack.packs[index].IndependentVoltage = independentVolt;
                            }
                            if (datas.Count() >= derive + 4)
                            {
                                // Like the pack current, this is a signed 32-bit value stored as a
                                // double.
                                double independentCurrent = (datas[derive++] << 24 | datas[derive++] << 16 | datas[derive++] << 8 | datas[derive++]);
                                pack.packs[index].IndependentCurrent = independentCurrent;
                            }
                            if (datas.Count() >= derive + 4)
                            {
                                UInt32 allRemainingCapacity = (UInt32)((datas[derive++] << 24) | (datas[derive++] << 16) | (datas[derive++] << 8) | datas[derive++]);
                                allRemainingCapacity *= 10;
                                pack.packs[index].AllRemainingCapacity = allRemainingCapacity;
                            }
                            if (datas.Count() >= derive + 4)
                            {
                                UInt32 allFullyCapacity = (UInt32)((datas[derive++] << 24) | (datas[derive++] << 16) | (datas[derive++] << 8) | datas[derive++]);
                                allFullyCapacity *= 10;
                                pack.packs[index].AllFullyCapacity = allFullyCapacity;
                            }
                            if (datas.Count() >= derive + 4)
                            {
                                UInt32 totalDSGEctronic = (UInt32)((datas[derive++] << 24) | (datas[derive++] << 16) | (datas[derive++] << 8) | datas[derive++]);
                                pack.packs[index].TotalDSGEctronic = totalDSGEctronic;
                            }
                            if (datas.Count() >= derive + 4)
                            {
                                UInt32 totalCHGEctronic = (UInt32)(datas[derive++] << 24 | datas[derive++] << 16 | datas[derive++] << 8 | datas[derive++]);
                                pack.packs[index].TotalCHGEctronic = totalCHGEctronic;
                            }
                        }

                        catch (Exception ex)
                        {
                            return new PACKAnalog();
                        }

                        break;
                    }
                    
                    // index is 0, so the bound is 0 and no bytes are skipped here.
                    while (derive < packLen * index)
                    {
                        derive++;
                    }
                }

                // On success, packs[0] holds the decoded entry; it is null when infoLen was 4 or
                // less.
                return pack;
            }

            catch
            {
                return new PACKAnalog();
            }
        }
    }
}
