/*
 * Parses battery-pack analog frames into PACKData.PACKAnalogData records, and defines a small
 * id-plus-payload message holder. Both PACKAnalog constructors drop the first two frame bytes,
 * then walk the rest with one cursor m. They read big-endian fields in a fixed order: cell count
 * and voltages, temperature count and readings, current, voltage, capacities, cycles and design
 * capacity. The first constructor sizes packs for one record and reads SOC, SOH and several totals
 * straight from the frame while bytes remain. The second can hold up to 32 records and computes
 * SOC and SOH from the capacities. A read past the end stops parsing and keeps whatever was
 * already filled.
 */
using System;
using System.Linq;
using System.IO.Ports;
using LorlaTec.Model;


namespace LorlaTec.Interface
{
    /// <summary>
    /// Pairs a numeric identifier with a raw payload, plus a flag that no constructor sets, so
    /// IsPolling starts false.
    /// </summary>
    public class CANPack
    {
        public UInt32 id;
        public byte[] data;
        public bool IsPolling;
        /// <summary>
        /// Keeps the caller's array reference itself, so later changes to that array show through
        /// data.
        /// </summary>
        public CANPack(UInt32 id, byte[] data)
        {
            this.id = id;
            this.data = data;
        }
        /// <summary>
        /// Leaves id at 0 and data null until the caller assigns them.
        /// </summary>
        public CANPack()
        {
        }
    }
    public class PACKAnalog
    {
        /// <summary>
        /// Number of records the frame was sized for; the first constructor fixes it at 1, the
        /// second may take it from the frame.
        /// </summary>
        public int pkCount;
        /// <summary>
        /// One entry per record, indexed by setrow; entries stay null when parsing stops before
        /// they are created.
        /// </summary>
        public PACKData.PACKAnalogData[] packs;

        public PACKAnalog()
        {

        }
        /// <summary>
        /// Parses a single-record frame and guards the whole parse with a catch-all, so a malformed
        /// frame yields a partly filled or empty object instead of an exception.
        /// </summary>
        public PACKAnalog(byte[] bytes, byte adr, int infoLen)
        {
            try
            {
                pkCount = 1;
                var infoVer = bytes[1];
                packs = new PACKData.PACKAnalogData[pkCount];
                // Payload starts after the first two bytes; a frame shorter than two bytes throws
                // here or at bytes[1], and the outer catch swallows it, leaving packs null or
                // empty.
                byte[] BinForm20 = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, BinForm20, 0, BinForm20.Length);
                // Bytes per record; with pkCount at 1 this is the whole payload length.
                var r_len = BinForm20.Length / pkCount;
                int m = 0;
                for (int i = 0; i < pkCount; i++)
                {
                    // Since pkCount is 1, i is always 0 here, so setrow is 0 whether or not adr is
                    // 255.
                    var setrow = adr == 255 ? i : 0;
                    // With infoLen of 4 or less nothing is parsed and packs[0] stays null.
                    if (infoLen > 4)
                    {
                        try
                        {
                            int num = BinForm20[m++];
                            // A cell count above 32 ends construction before the record is
                            // created, so packs[0] remains null.
                            if (num > 32)
                            {
                                return;
                            }
                            packs[setrow] = new PACKData.PACKAnalogData();
                            packs[setrow].BatteryNum = num;
                            packs[setrow].SingleBatteryVoltages = new double[num];
                            for (int j = 0; j < num; j++)
                            {
                                // Each cell value is two bytes, high byte first: 0x0C 0xE4 gives
                                // 3300, stored as the raw number without scaling.
                                ushort voltageH = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                                packs[setrow].SingleBatteryVoltages[j] = voltageH;
                            }
                            int numTemp = BinForm20[m++];
                            packs[setrow].TemperatureNum = numTemp;
                            packs[setrow].Temperatures = new ushort[numTemp];
                            for (int j = 0; j < numTemp; j++)
                            {
                                ushort temp = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                                packs[setrow].Temperatures[j] = temp;
                            }
                            // Casting to short makes the current signed: 0xFF 0x38 gives 65336 as
                            // an int, which becomes -200.
                            short packCurrent = (short)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packs[setrow].PackCurrent = packCurrent;
                            ushort packVoltage = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packs[setrow].PackAllVoltage = packVoltage;
                            // Raw value is scaled by 10: 0x01 0xF4 is 500, stored as 5000.
                            int packResidueCapacity = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packResidueCapacity *= 10;
                            packs[setrow].PackRemainingCapacity = packResidueCapacity;
                            // Skips one byte between the remaining and full capacity fields
                            // without reading it.
                            m++;
                            int packCapacity = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packCapacity *= 10;
                            packs[setrow].PackFullyCapacity = packCapacity;
                            ushort packCT = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packs[setrow].Cycles = packCT;
                            // Kept in a double so the SOH check below can test it against zero.
                            double packDesignCapacity = (BinForm20[m++] << 8) + BinForm20[m++];
                            packDesignCapacity *= 10;
                            packs[setrow].PackDesignCapacity = packDesignCapacity;
                            // SOC is one byte taken as-is and clamped: 120 becomes 100, 87 stays
                            // 87.
                            byte pi = BinForm20[m++];
                            if (pi > 100)
                            {
                                pi = 100;
                            }
                            ushort soc = pi;
                            packs[setrow].SOC = (ushort)soc;

                            // Each trailing field is read only if enough bytes remain, so shorter
                            // frames still parse and leave these properties at their defaults.
                            if (BinForm20.Count() >= m + 4)
                            {
                                uint TotalCHGCapacity = (uint)((BinForm20[m++] << 24) + (BinForm20[m++] << 16) + (BinForm20[m++] << 8) + BinForm20[m++]);
                                packs[setrow].TotalCHGCapacity = TotalCHGCapacity;

                            }
                            if (BinForm20.Count() >= m + 4)
                            {
                                uint TotalDSGCapacity = (uint)((BinForm20[m++] << 24) + (BinForm20[m++] << 16) + (BinForm20[m++] << 8) + BinForm20[m++]);


                                packs[setrow].TotalDSGCapacity = TotalDSGCapacity;


                            }
                            // When the design capacity is zero, this byte is not consumed: m stays
                            // put, SOH is stored as 0, and the next fields are read from that same
                            // position.
                            if (BinForm20.Count() >= m + 1)
                            {
                                double soh = 0;
                                if (packDesignCapacity != 0)
                                {
                                    soh = BinForm20[m++];
                                }
                                packs[setrow].SOH = (double)soh;

                            }

                            if (BinForm20.Count() >= m + 2)
                            {
                                ushort independentVoltage = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                                packs[setrow].IndependentVoltage = independentVoltage;

                            }
                            if (BinForm20.Count() >= m + 2)
                            {
                                short independentCurrent = (short)((BinForm20[m++] << 8) + BinForm20[m++]);
                                packs[setrow].IndependentCurrent = independentCurrent;

                            }

                            if (BinForm20.Count() >= m + 4)
                            {
                                // The 32-bit total is assembled high byte first, then scaled by
                                // 10, like the 16-bit capacities above.
                                uint allRemainingCapacity = (uint)((BinForm20[m++] << 24) + (BinForm20[m++] << 16) + (BinForm20[m++] << 8) + BinForm20[m++]);
                                allRemainingCapacity *= 10;
                                packs[setrow].AllRemainingCapacity = allRemainingCapacity;

                            }
                            if (BinForm20.Count() >= m + 4)
                            {
                                uint allFullyCapacity = (uint)((BinForm20[m++] << 24) + (BinForm20[m++] << 16) + (BinForm20[m++] << 8) + BinForm20[m++]);
                                allFullyCapacity *= 10;
                                packs[setrow].AllFullyCapacity = allFullyCapacity;

                            }

                            if (BinForm20.Count() >= m + 4)
                            {
                                uint totalDSGEctronic = (uint)((BinForm20[m++] << 24) + (BinForm20[m++] << 16) + (BinForm20[m++] << 8) + BinForm20[m++]);
                                packs[setrow].TotalDSGEctronic = totalDSGEctronic;

                            }
                            if (BinForm20.Count() >= m + 4)
                            {
                                uint totalCHGEctronic = (uint)((BinForm20[m++] << 24) + (BinForm20[m++] << 16) + (BinForm20[m++] << 8) + BinForm20[m++]);
                                packs[setrow].TotalCHGEctronic = totalCHGEctronic;

                            }
                        }
                        catch (Exception)
                        {  
                            // An out-of-range read on a truncated frame lands here; fields already
                            // assigned are kept.
                            return;
                        }
                    }
                    // Moves the cursor to the start of row setrow (r_len * setrow); with setrow 0
                    // the target is 0, so m does not move.
                    while (m < r_len * (setrow))
                    {
                        m++;
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Parses a frame that may carry several records when _isFF is set. Here SOC and SOH are
        /// computed from the capacities rather than read from the frame. Nothing catches a frame
        /// shorter than two bytes, so that exception reaches the caller.
        /// </summary>
        public PACKAnalog(byte[] bytes, bool _isFF, byte adr, int infoLen)
        {
            pkCount = 1;
            if (_isFF)
            {
                // With _isFF, the second frame byte is the record count.
                pkCount = bytes[1];
               
                // A count of 0 is treated as one record.
                if (pkCount < 1)
                {
                    pkCount = 1;
                }
                // More than 32 records ends construction with packs still null.
                if (pkCount > 32)
                {
                    return;
                }
            }

            else
            {
                pkCount = 1;
                // Without _isFF, the second byte is read but is not used as a count.
                var infoVer = bytes[1];
            }
            packs = new PACKData.PACKAnalogData[pkCount];
            byte[] BinForm20 = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, BinForm20, 0, BinForm20.Length);
            var r_len = BinForm20.Length / pkCount;
            int m = 0;
            for (int i = 0; i < pkCount; i++)
            {
                // Records are read back to back with no realignment between them, so each record's
                // length follows from its own cell and temperature counts.
                var setrow = _isFF ? i : 0;
                if (infoLen > 4)
                {
                    try
                    {
                        // Unlike the single-record constructor, this cell count has no upper cap.
                        int num = BinForm20[m++];

                        packs[setrow] = new PACKData.PACKAnalogData();
                        packs[setrow].BatteryNum = num;
                        packs[setrow].SingleBatteryVoltages = new double[num];
                        for (int j = 0; j < num; j++)
                        {
                            ushort voltageH = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packs[setrow].SingleBatteryVoltages[j] = voltageH;
                        }
                        int numTemp = BinForm20[m++];
                        packs[setrow].TemperatureNum = numTemp;
                        packs[setrow].Temperatures = new ushort[numTemp];
                        for (int j = 0; j < numTemp; j++)
                        {
                            ushort temp = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packs[setrow].Temperatures[j] = temp;
                        }
                        short packCurrent = (short)((BinForm20[m++] << 8) + BinForm20[m++]);
                        packs[setrow].PackCurrent = packCurrent;
                        ushort packVoltage = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                        packs[setrow].PackAllVoltage = packVoltage;
                        int packResidueCapacity = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                        packResidueCapacity *= 10;
                        packs[setrow].PackRemainingCapacity = packResidueCapacity;
                        m++;
                        int packCapacity = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                        packCapacity *= 10;
                        packs[setrow].PackFullyCapacity = packCapacity;
                        ushort packCT = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                        packs[setrow].Cycles = packCT;
                        double packDesignCapacity = (BinForm20[m++] << 8) + BinForm20[m++];
                        packDesignCapacity *= 10;
                        packs[setrow].PackDesignCapacity = packDesignCapacity;
                        // SOC is the remaining capacity over the full capacity in percent, clamped
                        // at 100 and rounded: 4500/5000 gives 90. A zero full capacity with
                        // nonzero remaining gives infinity, which the clamp turns into 100.
                        double soc = (double)packResidueCapacity / (double)packCapacity * 100;
                        if (soc > 100)
                        {
                            soc = 100;
                        }
                        ushort soc1 = (ushort)Math.Round(soc, 0);
                        packs[setrow].SOC = (ushort)soc1;
                        double soh = 0;
                        // SOH is the full capacity over the design capacity in percent: 4800/5000
                        // gives 96. It stays 0 when the design capacity is zero.
                        if (packDesignCapacity != 0)
                        {
                            soh = (double)packCapacity / (double)packDesignCapacity * 100;
                            // Under 10 cycles, SOH is forced to 100 whatever the ratio, so
                            // 4800/5000 with 5 cycles stores 100.
                            if (packCT < 10)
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
                        ushort soh1 = (ushort)Math.Round(soh, 0);
                        packs[setrow].SOH = (double)soh1;
                        // Optional trailing fields are read only when bytes remain; their absence
                        // leaves the defaults.
                        if (BinForm20.Count() >= m + 2)
                        {
                            ushort independentVoltage = (ushort)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packs[setrow].IndependentVoltage = independentVoltage;

                        }
                        if (BinForm20.Count() >= m + 2)
                        {
                            short independentCurrent = (short)((BinForm20[m++] << 8) + BinForm20[m++]);
                            packs[setrow].IndependentCurrent = independentCurrent;

                        }
                    }
                    catch (Exception)
                    {
                        // A truncated record stops the whole loop. Earlier records are complete,
                        // this one is partly filled, and later entries stay null.
                        break;
                    }
                }
            }
        }
    }
}
