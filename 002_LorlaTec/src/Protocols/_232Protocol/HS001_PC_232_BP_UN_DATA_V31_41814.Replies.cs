/*
 * Decodes a pack-alarm reply frame for this RS232 protocol class into a PACKAlarms object that
 * holds a single PACKAlarmData entry. PACKAlarmss walks the byte array with one running offset
 * that starts at index 2. It reads a counted block of per-cell alarm codes, then a counted block
 * of per-temperature alarm codes, then three pack-level alarm codes, then up to fifteen optional
 * status bytes. Alarm codes 0 to 2 map directly to AlarmEnum, and any other value becomes
 * OtherErr. A short frame yields a partly filled result instead of an exception.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using System;
using System.Linq;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V31_41814 : RS232Protocal
    {
        /// <summary>
        /// Returns the decoded alarms. infoLen only decides whether the body is parsed at all; the
        /// read positions come from the count bytes inside the frame.
        /// </summary>
        public PACKAlarms PACKAlarmss(byte[] bytes, byte adr, int infoLen)
        {
            PACKAlarms packAlarms = new PACKAlarms();
            // Every read below shares this offset, so the order of reads in this method is the
            // wire order. Adding or removing a read shifts all later fields.
            var offset = 2;
            // Exactly one pack slot is allocated, and the loop runs once with i = 0.
            var packb = 1;
            var bins = bytes[1];
            packAlarms.packs = new PACKData.PACKAlarmData[packb];
            for (byte i = 0; i < packb; i++)
            {
                int packAddress = 0;
                // With adr 255 the slot is the loop index; with any other value it is slot 0. With
                // one pack both choices give 0, so the guard below does not return here.
                if (adr != 255)
                {
                    packAddress = 0;
                }
                else
                {
                    packAddress = i;
                }
                if (packAddress >= packb)
                {
                    return packAlarms;
                }
                packAlarms.packs[packAddress] = new LorlaTec.Interface.PACKData.PACKAlarmData();
                // When infoLen is 4 or less, the pack entry keeps its default field values and no
                // bytes are read.
                if (infoLen > 4)
                {
                    try
                    {
                        // Cell count. With num = 3, the cell codes sit at indices 3 to 5 and the
                        // temperature count sits at index 6.
                        var num = bytes[offset++];
                        packAlarms.packs[packAddress].BatteryNum = num;
                        packAlarms.packs[packAddress].SingleBatteryAlarms = new AlarmEnum[num];
                        for (byte j = 0; j < num; j++)
                        {
                            var idx = offset++;
                            // The >= 0 test always holds for a byte, so only values above 2 fall
                            // through to OtherErr.
                            if (bytes[idx] <= 2 && bytes[idx] >= 0)
                                packAlarms.packs[packAddress].SingleBatteryAlarms[j] = (AlarmEnum)bytes[idx];
                            else
                                packAlarms.packs[packAddress].SingleBatteryAlarms[j] = AlarmEnum.OtherErr;
                        }
                        // The temperature count follows the cell codes directly. Continuing the
                        // example, tnum = 2 puts the temperature codes at indices 7 and 8.
                        var tnum = bytes[offset++];
                        packAlarms.packs[packAddress].TemperatureNum = tnum;
                        packAlarms.packs[packAddress].TemperatureAlarms = new AlarmEnum[tnum];
                        for (byte j = 0; j < tnum; j++)
                        {
                            var idx = offset++;
                            if (bytes[idx] <= 2 && bytes[idx] >= 0)
                                packAlarms.packs[packAddress].TemperatureAlarms[j] = (AlarmEnum)bytes[idx];
                            else
                                packAlarms.packs[packAddress].TemperatureAlarms[j] = AlarmEnum.OtherErr;
                        }
                        // The three pack-level codes come next, at indices 9, 10 and 11 in the
                        // example. The required part therefore ends at index num + tnum + 6.
                        var chargeCurrentA = bytes[offset++];
                        if (chargeCurrentA <= 2 && chargeCurrentA >= 0)
                            packAlarms.packs[packAddress].PACKChargeCurrent = (AlarmEnum)chargeCurrentA;
                        else
                            packAlarms.packs[packAddress].PACKChargeCurrent = AlarmEnum.OtherErr;
                        var packVoltageA = bytes[offset++];
                        if (packVoltageA <= 2 && packVoltageA >= 0)
                            packAlarms.packs[packAddress].PACKAllVoltage = (AlarmEnum)packVoltageA;
                        else
                            packAlarms.packs[packAddress].PACKAllVoltage = AlarmEnum.OtherErr;
                        var dischargeCurrentA = bytes[offset++];
                        if (dischargeCurrentA <= 2 && dischargeCurrentA >= 0)
                            packAlarms.packs[packAddress].PACKDisChargeCurrent = (AlarmEnum)dischargeCurrentA;
                        else
                            packAlarms.packs[packAddress].PACKDisChargeCurrent = AlarmEnum.OtherErr;
                        // Each optional status byte is read only when index offset exists in the
                        // array. Offset does not advance on a miss, so every later check also
                        // fails. Fields therefore stop at the first missing byte, and the rest
                        // keep their defaults.
                        if (bytes.Count() >= offset + 1)
                        {
                            // In the example frame this first status byte is at index 12. A
                            // 12-byte array carries none of the optional bytes, and a 27-byte
                            // array carries all fifteen.
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ProtectStates1 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ProtectStates2 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].InstructionsStates = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ControlStates = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ErrStates = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].EqualisationStates1 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].EqualisationStates2 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].AlarmStates1 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].AlarmStates2 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ErrStates2 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ProtectStates3 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ActiveEqualisationStates1 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ActiveEqualisationStates2 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ActiveEqualisationStates3 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            packAlarms.packs[packAddress].ActiveEqualisationStates4 = aa;
                        }
                        if (bytes.Count() >= offset + 1)
                        {
                            var aa = bytes[offset++];
                            // Last optional byte; any bytes after it in the array are ignored.
                            packAlarms.packs[packAddress].ErrStates3 = aa;
                        }
                    }
                    catch (Exception)
                    {
                        // A frame shorter than its own counts throws an index error inside the
                        // try. The partly filled result is returned here instead of letting the
                        // exception propagate.
                        return packAlarms;
                    }
                }
            }
            // Reached after the single loop pass, including the case where infoLen was too small
            // and nothing was parsed.
            return packAlarms;
        }
    }
}
