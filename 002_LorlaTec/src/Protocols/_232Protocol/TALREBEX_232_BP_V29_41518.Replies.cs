/*
 * Parses a battery pack's analog-data reply into a PACKAnalog for this RS232 protocol. The bytes
 * after a two-byte header are read with a running offset in a fixed order. The order is cell
 * voltages, temperatures, current, pack voltage, capacities, cycles and SOC, followed by optional
 * trailing fields read only while enough bytes remain.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using System;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V29_41518 : RS232Protocal
    {
         /// <summary>
         /// Builds one PACKAnalogData from the reply body. It returns an empty PACKAnalog when the
         /// cell count exceeds 16 or any read fails. If infoLen is 4 or less, nothing is parsed and
         /// packs holds a single null entry.
         /// </summary>
         private PACKAnalog Analog(byte[] bytes, byte adr, int infoLen)
        {
            int packnum = 1;
            packnum = 1;
            var nums = bytes[1];

            PACKAnalogData[] analogDatas = new PACKAnalogData[packnum];

            // Drops the first two reply bytes, so offset 0 is the first field of the pack data.
            byte[] tempbytes = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, tempbytes, 0, tempbytes.Length);
            // With packnum fixed at 1, each pack's slice is the whole remaining body.
            int onePackDataLen = tempbytes.Length / packnum;
            int offset = 0;
            for (int i = 0; i < packnum; i++)
            {
                // Address 0xFF selects the slot by loop index; any other address writes slot 0.
                // With one pack, both cases give slot 0.
                int temIndex = adr == 0xFF ? i : 0;
                if (infoLen > 4)
                {
                    try
                    {
                        // The first body byte is the cell count. Each cell then takes two bytes,
                        // so it also fixes where every later field starts.
                        int singleBatteryNum = tempbytes[offset++];
                        if (singleBatteryNum > 16)
                        {
                            return new PACKAnalog();
                        }
                        analogDatas[temIndex] = new PACKAnalogData();
                        analogDatas[temIndex].BatteryNum = singleBatteryNum;
                        analogDatas[temIndex].SingleBatteryVoltages = new double[singleBatteryNum];
                        for (int j = 0; j < singleBatteryNum; j++)
                        {
                            // Big-endian 16-bit value; for example, 0x0C 0xE4 gives 3300.
                            UInt16 singleVoltage = (ushort)((tempbytes[offset++] << 8) + (tempbytes[offset++]));
                            analogDatas[temIndex].SingleBatteryVoltages[j] = singleVoltage;
                        }

                        // The temperature count follows the last cell, and two bytes are read per
                        // sensor.
                        int tempreture = tempbytes[offset++];
                        analogDatas[temIndex].TemperatureNum = tempreture;
                        analogDatas[temIndex].Temperatures = new ushort[tempreture];
                        for (int j = 0; j < tempreture; j++)
                        {
                            UInt16 tempertures = (ushort)((tempbytes[offset++] << 8) + (tempbytes[offset++]));
                            analogDatas[temIndex].Temperatures[j] = tempertures;
                        }

                        UInt16 current = (UInt16)((tempbytes[offset++] << 8) + (tempbytes[offset++]));
                        // The raw 16-bit value is reinterpreted as signed, so 0xFF 0x9C (65436)
                        // becomes -100.
                        analogDatas[temIndex].PackCurrent = (short)current;

                        UInt16 voltage = (UInt16)((tempbytes[offset++] << 8) + (tempbytes[offset++]));
                        analogDatas[temIndex].PackAllVoltage = voltage;

                        // Big-endian 32-bit value scaled by 10; for example, 00 00 27 10 gives
                        // 10000, stored as 100000.
                        double RelativeElectricity = (tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++];
                        RelativeElectricity *= 10;
                        analogDatas[temIndex].PackRemainingCapacity = RelativeElectricity;

                        // One byte between remaining and full capacity is skipped without being
                        // read.
                        offset++;

                        double FullRelativeElectricity = (tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++];
                        FullRelativeElectricity *= 10;
                        analogDatas[temIndex].PackFullyCapacity = FullRelativeElectricity;

                        UInt16 count = (UInt16)((tempbytes[offset++] << 8) + (tempbytes[offset++]));
                        analogDatas[temIndex].Cycles = count;

                        // Design capacity uses the same 32-bit, times-10 scaling. Its value later
                        // decides whether the health byte is kept.
                        double battery_DesignCap = (tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++];
                        battery_DesignCap *= 10;
                        analogDatas[temIndex].PackDesignCapacity = battery_DesignCap;

                        byte rc = tempbytes[offset++];
                        // SOC is capped at 100, so a byte of 112 is stored as 100.
                        if (rc > 100)
                        {
                            rc = 100;
                        }
                        UInt16 rc2 = (UInt16)rc;
                        analogDatas[temIndex].SOC = rc2;


                        // Each trailing field is read only when enough bytes remain for it. In a
                        // shorter reply, those fields keep the defaults of a new PACKAnalogData.
                        if (tempbytes.Count() >= offset + 4)
                        {
                            UInt32 electricity = (UInt32)((tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++]);
                            analogDatas[temIndex].TotalCHGCapacity = electricity;
                        }
                        if (tempbytes.Count() >= offset + 4)
                        {
                            UInt32 electricity = (UInt32)((tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++]);
                            analogDatas[temIndex].TotalDSGCapacity = electricity;
                        }
                        if (tempbytes.Count() >= offset + 1)
                        {
                            double SOH = 0;
                            byte sohByte = tempbytes[offset++];
                            // The health byte is always consumed, but its value is used only when
                            // the design capacity is nonzero; otherwise SOH stays 0.
                            if (battery_DesignCap != 0)
                            {
                                SOH = sohByte;
                            }
                            analogDatas[temIndex].SOH = SOH;
                        }
                        if (tempbytes.Count() >= offset + 2)
                        {
                            UInt16 current2 = (UInt16)((tempbytes[offset++] << 8) + (tempbytes[offset++]));
                            analogDatas[temIndex].IndependentVoltage = current2;
                        }
                        if (tempbytes.Count() >= offset + 2)
                        {
                            // Unlike the independent voltage above, this two-byte value is cast to
                            // short, so the top bit makes it negative.
                            short current2 = (short)((tempbytes[offset++] << 8) + (tempbytes[offset++]));
                            analogDatas[temIndex].IndependentCurrent = current2;
                        }
                        if (tempbytes.Count() >= offset + 4)
                        {
                            UInt32 electricity = (UInt32)((tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++]);
                            // Both overall capacities are scaled by 10 like the pack capacities.
                            // The two cumulative totals after them are stored unscaled.
                            electricity *= 10;

                            analogDatas[temIndex].AllRemainingCapacity = electricity;
                        }
                        if (tempbytes.Count() >= offset + 4)
                        {
                            UInt32 electricity = (UInt32)((tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++]);
                            electricity *= 10;
                            analogDatas[temIndex].AllFullyCapacity = electricity;
                        }
                        if (tempbytes.Count() >= offset + 4)
                        {
                            UInt32 electricity = (UInt32)((tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++]);
                            analogDatas[temIndex].TotalDSGEctronic = electricity;
                        }
                        if (tempbytes.Count() >= offset + 4)
                        {
                            UInt32 electricity = (UInt32)((tempbytes[offset++] << 24) + (tempbytes[offset++] << 16) + (tempbytes[offset++] << 8) + tempbytes[offset++]);
                            analogDatas[temIndex].TotalCHGEctronic = electricity;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in the parse, such as reading past the end of a short
                        // reply, yields an empty PACKAnalog instead of a partly filled one.
                        return new PACKAnalog();
                    }
                }
                // Advances the offset to the start of slice temIndex; for slot 0 the bound is 0,
                // so it does not move.
                while (offset < onePackDataLen * temIndex)
                { offset++; }
            }
            // The result holds the parsed pack array, or a null entry when infoLen skipped
            // parsing.
            PACKAnalog packAnalog = new PACKAnalog() { packs = analogDatas };
            return packAnalog;
        }
    }
}
