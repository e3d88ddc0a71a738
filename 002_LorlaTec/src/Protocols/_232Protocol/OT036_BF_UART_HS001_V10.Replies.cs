/*
 * Parses a battery-pack analog reply into a PACKAnalog holding one pack record, as part of the
 * OT036_BF_UART_HS001_V10 RS232 protocol class. Fields are read big-endian through a single
 * advancing byte cursor, starting with cell and temperature lists and then fixed pack values.
 * Trailing totals are read only when enough bytes remain. Any malformed input ends in an empty
 * PACKAnalog rather than an exception.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using System;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT036_BF_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// bytes is the raw reply. Its first two bytes are skipped and the rest is read as the info
        /// area. The data is decoded only when infoLen is greater than 4; otherwise packs[0] stays
        /// null and the one-slot pack is still returned.
        /// </summary>
        public PACKAnalog PACKAnalog(byte[] bytes, byte adr, int infoLen)
        {
            try
            {
                var pack = new PACKAnalog();
                pack.pkCount = 1;
                pack.packs = new PACKData.PACKAnalogData[pack.pkCount];
                // A reply shorter than two bytes gives a negative length here, which throws and is
                // caught by the outer catch.
                var infoList = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, infoList, 0, infoList.Length);
                // With pkCount fixed at 1, each pack's block is the whole info area.
                var unitLength = infoList.Length / pack.pkCount;
                var t = 0;
                for (var i = 0; i < pack.pkCount; i++)
                {
                    // Since i only takes the value 0, num is 0 whatever adr is.
                    var num = adr == 255 ? i : 0;
                    if (infoLen > 4)
                    {
                        try
                        {
                            int bNum = infoList[t++];
                            // More than 32 cells is treated as a bad frame and gives an empty
                            // result rather than a partly filled one.
                            if (bNum > 32)
                            {
                                return new PACKAnalog();
                            }
                            pack.packs[num] = new PACKData.PACKAnalogData();
                            pack.packs[num].BatteryNum = bNum;
                            pack.packs[num].SingleBatteryVoltages = new double[bNum];
                            for (int j = 0; j < bNum; j++)
                            {
                                // Each cell voltage is a raw 16-bit big-endian value with no
                                // scaling, so bytes 0x0C 0xE4 store 3300.
                                ushort value = (ushort)((infoList[t++] << 8) + infoList[t++]);
                                pack.packs[num].SingleBatteryVoltages[j] = value;
                            }

                            var tNum = infoList[t++];
                            pack.packs[num].TemperatureNum = tNum;
                            pack.packs[num].Temperatures = new ushort[tNum];
                            for (int j = 0; j < tNum; j++)
                            {
                                ushort value = (ushort)((infoList[t++] << 8) + infoList[t++]);
                                pack.packs[num].Temperatures[j] = value;
                            }

                            // The four bytes combine as a signed int before widening, so FF FF FF
                            // 9C gives -100, which allows a negative current.
                            double current = (infoList[t++] << 24) | (infoList[t++] << 16)
                                             | (infoList[t++] << 8) | infoList[t++];
                            pack.packs[num].PackCurrent = current;

                            var voltage = (ushort)((infoList[t++] << 8) + infoList[t++]);
                            pack.packs[num].PackAllVoltage = voltage;

                            // Capacities are sent in units of ten, so bytes 0x01 0xF4 (500) store
                            // 5000. Full and design capacity below are scaled the same way.
                            int dlRemainBattery = (ushort)((infoList[t++] << 8) + infoList[t++]);
                            dlRemainBattery *= 10;
                            pack.packs[num].PackRemainingCapacity = dlRemainBattery;

                            // 软件状态
                            t++;

                            int dlFullBattery = (ushort)((infoList[t++] << 8) + infoList[t++]);
                            dlFullBattery *= 10;
                            pack.packs[num].PackFullyCapacity = dlFullBattery;

                            var circle = (ushort)((infoList[t++] << 8) + infoList[t++]);
                            pack.packs[num].Cycles = circle;

                            double dlDesignBattery = (infoList[t++] << 8) + infoList[t++];
                            dlDesignBattery *= 10;
                            pack.packs[num].PackDesignCapacity = dlDesignBattery;

                            // A SOC byte above 100 is clamped, so 0x78 (120) is stored as 100.
                            var ocvsoc = (byte)infoList[t++];
                            if (ocvsoc > 100)
                            {
                                ocvsoc = 100;
                            }

                            var percent = (ushort)ocvsoc;
                            pack.packs[num].SOC = percent;

                            // Each optional field after SOC is read only if its full width
                            // remains, so a shorter frame leaves the later fields at their
                            // defaults instead of throwing.
                            if (infoList.Count() >= t + 4)
                            {
                                uint charge = (uint)((infoList[t++] << 24) + (infoList[t++] << 16) + (infoList[t++] << 8) + (infoList[t++] << 0));
                                pack.packs[num].TotalCHGCapacity = charge;
                            }
                            if (infoList.Count() >= t + 4)
                            {
                                uint discharge = (uint)((infoList[t++] << 24) + (infoList[t++] << 16) + (infoList[t++] << 8) + (infoList[t++] << 0));
                                pack.packs[num].TotalDSGCapacity = discharge;
                            }

                            // The SOH byte is consumed only when design capacity is nonzero;
                            // otherwise SOH is stored as 0 and the cursor does not advance.
                            if (infoList.Count() >= t + 1)
                            {
                                double Shealth = 0;
                                if (dlDesignBattery != 0)
                                {
                                    Shealth = infoList[t++];
                                }
                                pack.packs[num].SOH = Shealth;
                            }

                            if (infoList.Count() >= t + 2)
                            {
                                ushort Ivoltage = (ushort)((infoList[t++] << 8) + infoList[t++]);
                                pack.packs[num].IndependentVoltage = Ivoltage;
                            }

                            if (infoList.Count() >= t + 4)
                            {
                                // This is signed like the pack current, so a high first byte
                                // yields a negative value.
                                var Icurrent = (double)((infoList[t++] << 24) | (infoList[t++] << 16) | (infoList[t++] << 8) | (infoList[t++] << 0));
                                pack.packs[num].IndependentCurrent = Icurrent;
                            }

                            if (infoList.Count() >= t + 4)
                            {
                                // This is a 32-bit count multiplied by 10 in uint arithmetic, the
                                // same way as the 16-bit capacities.
                                uint IremainBattery = (uint)((infoList[t++] << 24) + (infoList[t++] << 16) + (infoList[t++] << 8) + (infoList[t++] << 0));
                                IremainBattery *= 10;
                                pack.packs[num].AllRemainingCapacity = IremainBattery;
                            }

                            if (infoList.Count() >= t + 4)
                            {
                                uint IfullBattery = (uint)((infoList[t++] << 24) + (infoList[t++] << 16) + (infoList[t++] << 8) + (infoList[t++] << 0));
                                IfullBattery *= 10;
                                pack.packs[num].AllFullyCapacity = IfullBattery;
                            }
                            if (infoList.Count() >= t + 4)
                            {
                                uint dsgEctronic = (uint)((infoList[t++] << 24) + (infoList[t++] << 16) + (infoList[t++] << 8) + (infoList[t++] << 0));
                                pack.packs[num].TotalDSGEctronic = dsgEctronic;
                            }
                            if (infoList.Count() >= t + 4)
                            {
                                uint chgEctronic = (uint)((infoList[t++] << 24) | (infoList[t++] << 16) | (infoList[t++] << 8) | (infoList[t++] << 0));
                                pack.packs[num].TotalCHGEctronic = chgEctronic;
                            }
                        }
                        catch (Exception)
                        {
                            // Reading past the end of infoList lands here, and the whole result is
                            // discarded.
                            return new PACKAnalog();
                        }
                    }
                    // Moves the cursor to the start of block num, which begins unitLength * num
                    // bytes into the info area.
                    while (t < (unitLength * num))
                    {
                        t++;
                    }
                }

                // The values are returned as decoded; callers apply any further unit scaling.
                return pack;
            }
            catch
            {
                // Catches failures from outside the decode block, such as a null or too-short
                // bytes array.
                return new PACKAnalog();
            }
        }

    }
}
