using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._232Protocol
{
    //232通信协议类OT046_ML_UART_HS001_V10
    public partial class OT046_ML_UART_HS001_V10 : RS232Protocal
    {      

        //模拟量帧返回辅助方法
        public PACKAnalog PACKAnalog(byte[] bytes, byte adr, int infoLen)
        {
            // Any exception, including an out-of-range read on a short frame, yields an empty
            // PACKAnalog rather than a partial one.
            try
            {
                PACKAnalog pack = new PACKAnalog();
                pack.pkCount = 1;
                byte pkCount = bytes[1];
                pack.packs = new PACKAnalogData[pack.pkCount];
                // The first two bytes of the reply are dropped; all offsets below count from the
                // byte after them.
                byte[] temp = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, temp, 0, temp.Length);
                int len = temp.Length / pack.pkCount;
                int index = 0;
                for (int i = 0; i < pack.pkCount; i++)
                {
                    // With address 0xFF each loop pass fills its own slot; any other address
                    // always writes slot 0.
                    int index1 = adr == 0xFF ? i : 0;
                    // When infoLen is 4 or less no fields are decoded and the slot stays null.
                    if (infoLen > 4)
                    {
                        try
                        {
                            int cellcount = temp[index++];
                            // More than 32 cells is treated as a bad frame and the whole result is
                            // discarded.
                            if (cellcount > 32)
                            {
                                return new PACKAnalog();
                            }
                            pack.packs[index1] = new PACKAnalogData();
                            pack.packs[index1].BatteryNum = cellcount;
                            pack.packs[index1].SingleBatteryVoltages = new double[cellcount];
                            for (int j = 0; j < cellcount; j++)
                            {
                                ushort vol = (ushort)(temp[index++] << 8);
                                vol += temp[index++];
                                pack.packs[index1].SingleBatteryVoltages[j] = vol;
                            }
                            int cellTempCount = temp[index++];
                            pack.packs[index1].TemperatureNum = cellTempCount;
                            pack.packs[index1].Temperatures = new ushort[cellTempCount];
                            for (int j = 0; j < cellTempCount; j++)
                            {
                                ushort Temp = (ushort)(temp[index++] << 8);
                                Temp += temp[index++];
                                pack.packs[index1].Temperatures[j] = Temp;
                            }
                            // The four bytes are combined as a signed int, so a high bit makes the
                            // current negative, e.g. FF FF FF 9C gives -100.
                            double current = temp[index++] << 24 | temp[index++] << 16 | temp[index++] << 8 | temp[index++];
                            pack.packs[index1].PackCurrent = current;
                            ushort total = (ushort)(temp[index++] << 8);
                            total += temp[index++];
                            pack.packs[index1].PackAllVoltage = total;
                            // Two big-endian bytes times ten, e.g. 01 F4 is 500, stored as 5000.
                            int left = (ushort)(temp[index++] << 8);
                            left += temp[index++];
                            left *= 10;
                            pack.packs[index1].PackRemainingCapacity = left;
                            // One byte between remaining and full capacity is skipped; removing
                            // this shifts every later field by one.
                            index++;
                            int full = (ushort)(temp[index++] << 8);
                            full += temp[index++];
                            full *= 10;
                            pack.packs[index1].PackFullyCapacity = full;
                            ushort cycle = (ushort)(temp[index++] << 8);
                            cycle += temp[index++];
                            pack.packs[index1].Cycles = cycle;
                            // This value feeds PackDesignCapacity and also decides below whether
                            // the SOH byte is read.
                            double chargecapacity = (temp[index++] << 8);
                            chargecapacity += temp[index++];
                            chargecapacity *= 10;
                            pack.packs[index1].PackDesignCapacity = chargecapacity;
                            byte soc = temp[index++];
                            // SOC is capped at 100 so an out-of-range byte never shows above full.
                            if (soc > 100) soc = 100;
                            ushort SOCUshort = (ushort)soc;
                            pack.packs[index1].SOC = SOCUshort;
                            // From here each field is optional and read only if enough bytes
                            // remain; order is fixed, so a shorter frame leaves the later fields
                            // at their defaults.
                            if (temp.Count() >= index + 4)
                            {
                                UInt32 CHGCapacity = (UInt32)((temp[index++] << 24) + (temp[index++] << 16) + (temp[index++] << 8) + temp[index++]);
                                pack.packs[index1].TotalCHGCapacity = CHGCapacity;
                            }
                            if (temp.Count() >= index + 4)
                            {
                                UInt32 DSGCapacity = (UInt32)((temp[index++] << 24) + (temp[index++] << 16) + (temp[index++] << 8) + temp[index++]);
                                pack.packs[index1].TotalDSGCapacity = DSGCapacity;
                            }
                            if (temp.Count() >= index + 1)
                            {
                                double soh = 0;
                                byte sohByte = temp[index++];
                                // The SOH byte is always consumed, but its value is used only when
                                // the capacity above is nonzero; otherwise SOH stays 0.
                                if (chargecapacity != 0)
                                {
                                    soh = sohByte;
                                }
                                pack.packs[index1].SOH = soh;
                            }
                            if (temp.Count() >= index + 2)
                            {
                                UInt16 IndependentVoltage = (UInt16)((temp[index++] << 8) + temp[index++]);
                                pack.packs[index1].IndependentVoltage = IndependentVoltage;
                            }
                            if (temp.Count() >= index + 4)//独立板电流2
                            {
                                double IndependentCurrent = temp[index++] << 24 | (uint)(temp[index++] << 16) | temp[index++] << 8 | temp[index++];
                                pack.packs[index1].IndependentCurrent = IndependentCurrent;
                            }
                            if (temp.Count() >= index + 4)
                            {
                                UInt32 TotalRemainingCapacity = (UInt32)((temp[index++] << 24) + (temp[index++] << 16) + (temp[index++] << 8) + temp[index++]);
                                // Scaled by ten like the per-pack capacities; e.g. a raw 1200
                                // becomes 12000.
                                TotalRemainingCapacity *= 10;
                                pack.packs[index1].AllRemainingCapacity = TotalRemainingCapacity;
                            }
                            if (temp.Count() >= index + 4)
                            {
                                UInt32 TotalRemainingCapacity = (UInt32)((temp[index++] << 24) + (temp[index++] << 16) + (temp[index++] << 8) + temp[index++]);
                                TotalRemainingCapacity *= 10;
                                pack.packs[index1].AllFullyCapacity = TotalRemainingCapacity;
                            }
                            if (temp.Count() >= index + 4)
                            {
                                UInt32 TotalDSGEctronic = (UInt32)((temp[index++] << 24) + (temp[index++] << 16) + (temp[index++] << 8) + temp[index++]);
                                pack.packs[index1].TotalDSGEctronic = TotalDSGEctronic;
                            }
                            if (temp.Count() >= index + 4)
                            {
                                UInt32 TotalCHGEctronic = (UInt32)(temp[index++] << 24 | temp[index++] << 16 | temp[index++] << 8 | temp[index++]);
                                pack.packs[index1].TotalCHGEctronic = TotalCHGEctronic;
                            }
                        }
                        catch (Exception) { return new PACKAnalog(); }
                    }
                    // Advances index to the start of this pack's share of the data, len bytes per
                    // pack; with slot 0 this does nothing.
                    while (index < len * index1)
                    {
                        index++;
                    }
                }
                return pack;
            }
            catch
            {
                return new PACKAnalog();
            }
        }
    }
}
