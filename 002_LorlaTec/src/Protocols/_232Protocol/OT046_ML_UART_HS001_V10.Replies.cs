/*
 * Decodes the analog-data reply of the OT046_ML_UART_HS001_V10 RS-232 protocol into a PACKAnalog
 * record. The method drops the two leading frame bytes and walks the rest with one running index.
 * It reads big-endian fields in a fixed order: cell voltages, temperatures, current, pack voltage,
 * capacities, cycles and SOC. Optional trailing fields follow and are read only while enough bytes
 * remain. A cell count above 32, a read past the end of the payload or a frame shorter than two
 * bytes yields an empty PACKAnalog instead of an exception.
 */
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
            // This outer handler catches failures before parsing starts, such as a frame shorter
            // than two bytes, where bytes[1] or the negative payload length throws.
            try
            {
                PACKAnalog pack = new PACKAnalog();
                // The result always holds exactly one pack, so packs has length 1.
                pack.pkCount = 1;
                byte pkCount = bytes[1];
                pack.packs = new PACKAnalogData[pack.pkCount];
                // The payload is everything from index 2 onward, so a 40-byte frame gives a
                // 38-byte payload.
                byte[] payload = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, payload, 0, payload.Length);
                // len is the size of one pack's block; with a pack count of 1 it equals the whole
                // payload length.
                int len = payload.Length / pack.pkCount;
                int index = 0;
                for (int i = 0; i < pack.pkCount; i++)
                {
                    // With adr 0xFF the slot follows the loop counter, otherwise it is 0; the loop
                    // runs only for i = 0, so the slot is 0 in both cases.
                    int slot = adr == 0xFF ? i : 0;
                    // When infoLen is 4 or less, nothing is parsed and packs[0] stays null,
                    // although the returned pack still reports a count of 1.
                    if (infoLen > 4)
                    {
                        try
                        {
                            int cellcount = payload[index++];
                            // A cell count above 32 rejects the whole frame rather than just
                            // truncating the cells.
                            if (cellcount > 32)
                            {
                                return new PACKAnalog();
                            }
                            pack.packs[slot] = new PACKAnalogData();
                            pack.packs[slot].BatteryNum = cellcount;
                            pack.packs[slot].SingleBatteryVoltages = new double[cellcount];
                            for (int j = 0; j < cellcount; j++)
                            {
                                // Each cell voltage is two big-endian bytes stored as a raw value
                                // with no scaling, e.g. 0x0C 0x80 gives 3200.
                                ushort vol = (ushort)(payload[index++] << 8);
                                vol += payload[index++];
                                pack.packs[slot].SingleBatteryVoltages[j] = vol;
                            }
                            int cellTempCount = payload[index++];
                            pack.packs[slot].TemperatureNum = cellTempCount;
                            pack.packs[slot].Temperatures = new ushort[cellTempCount];
                            for (int j = 0; j < cellTempCount; j++)
                            {
                                ushort temperature = (ushort)(payload[index++] << 8);
                                temperature += payload[index++];
                                pack.packs[slot].Temperatures[j] = temperature;
                            }
                            // The current is four big-endian bytes combined as an int, so a set
                            // top bit gives a negative value, e.g. FF FF FF 9C gives -100.
                            double current = payload[index++] << 24 | payload[index++] << 16 | payload[index++] << 8 | payload[index++];
                            pack.packs[slot].PackCurrent = current;
                            ushort total = (ushort)(payload[index++] << 8);
                            total += payload[index++];
                            pack.packs[slot].PackAllVoltage = total;
                            // Remaining capacity is scaled by 10, e.g. 0x01 0x2C gives 300 and
                            // then 3000.
                            int left = (ushort)(payload[index++] << 8);
                            left += payload[index++];
                            left *= 10;
                            pack.packs[slot].PackRemainingCapacity = left;
                            // One byte between remaining and full capacity is skipped unread, and
                            // the following offsets depend on it.
                            index++;
                            int full = (ushort)(payload[index++] << 8);
                            full += payload[index++];
                            full *= 10;
                            pack.packs[slot].PackFullyCapacity = full;
                            ushort cycle = (ushort)(payload[index++] << 8);
                            cycle += payload[index++];
                            pack.packs[slot].Cycles = cycle;
                            // This capacity is also scaled by 10, and its value later decides
                            // whether the SOH byte is used.
                            double chargecapacity = (payload[index++] << 8);
                            chargecapacity += payload[index++];
                            chargecapacity *= 10;
                            pack.packs[slot].PackDesignCapacity = chargecapacity;
                            byte soc = payload[index++];
                            // SOC is clamped to at most 100; being a byte, it cannot be negative.
                            if (soc > 100) soc = 100;
                            pack.packs[slot].SOC = soc;
                            // From here on, each optional field is read only when the payload
                            // still holds its full width, so shorter frames leave the later fields
                            // at their defaults.
                            if (payload.Count() >= index + 4)
                            {
                                UInt32 CHGCapacity = (UInt32)((payload[index++] << 24) + (payload[index++] << 16) + (payload[index++] << 8) + payload[index++]);
                                pack.packs[slot].TotalCHGCapacity = CHGCapacity;
                            }
                            if (payload.Count() >= index + 4)
                            {
                                UInt32 DSGCapacity = (UInt32)((payload[index++] << 24) + (payload[index++] << 16) + (payload[index++] << 8) + payload[index++]);
                                pack.packs[slot].TotalDSGCapacity = DSGCapacity;
                            }
                            if (payload.Count() >= index + 1)
                            {
                                double soh = 0;
                                byte sohByte = payload[index++];
                                // The SOH byte is always consumed, but its value is used only when
                                // the capacity above is nonzero; otherwise SOH stays 0.
                                if (chargecapacity != 0)
                                {
                                    soh = sohByte;
                                }
                                pack.packs[slot].SOH = soh;
                            }
                            if (payload.Count() >= index + 2)
                            {
                                // The independent voltage is two big-endian bytes stored raw.
                                UInt16 IndependentVoltage = (UInt16)((payload[index++] << 8) + payload[index++]);
                                pack.packs[slot].IndependentVoltage = IndependentVoltage;
                            }
                            if (payload.Count() >= index + 4)//独立板电流2
                            {
                                double IndependentCurrent = payload[index++] << 24 | (uint)(payload[index++] << 16) | payload[index++] << 8 | payload[index++];
                                pack.packs[slot].IndependentCurrent = IndependentCurrent;
                            }
                            if (payload.Count() >= index + 4)
                            {
                                UInt32 TotalRemainingCapacity = (UInt32)((payload[index++] << 24) + (payload[index++] << 16) + (payload[index++] << 8) + payload[index++]);
                                // The total capacities are scaled by 10, like the 16-bit
                                // capacities above.
                                TotalRemainingCapacity *= 10;
                                pack.packs[slot].AllRemainingCapacity = TotalRemainingCapacity;
                            }
                            if (payload.Count() >= index + 4)
                            {
                                UInt32 totalFullCapacity = (UInt32)((payload[index++] << 24) + (payload[index++] << 16) + (payload[index++] << 8) + payload[index++]);
                                totalFullCapacity *= 10;
                                pack.packs[slot].AllFullyCapacity = totalFullCapacity;
                            }
                            if (payload.Count() >= index + 4)
                            {
                                UInt32 TotalDSGEctronic = (UInt32)((payload[index++] << 24) + (payload[index++] << 16) + (payload[index++] << 8) + payload[index++]);
                                pack.packs[slot].TotalDSGEctronic = TotalDSGEctronic;
                            }
                            if (payload.Count() >= index + 4)
                            {
                                UInt32 TotalCHGEctronic = (UInt32)(payload[index++] << 24 | payload[index++] << 16 | payload[index++] << 8 | payload[index++]);
                                pack.packs[slot].TotalCHGEctronic = TotalCHGEctronic;
                            }
                        }
                        catch (Exception) { return new PACKAnalog(); }
                    }
                    // This loop moves index forward to len * slot, the start of the slot's block;
                    // it never moves backward, and for slot 0 the target is 0.
                    while (index < len * slot)
                    {
                        index++;
                    }
                }
                // The pack is returned even when infoLen skipped parsing, so callers may receive a
                // null entry in packs.
                return pack;
            }
            catch
            {
                // Every failure path returns the same empty PACKAnalog, so a failed parse looks
                // the same whatever its cause.
                return new PACKAnalog();
            }
        }
    }
}
