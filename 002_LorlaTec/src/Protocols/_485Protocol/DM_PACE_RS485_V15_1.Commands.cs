/*
 * Builds the request frames (SendPack) for a battery management system on an RS485 link and
 * decodes the pack analog reply. Each builder passes a payload, the device address and a command
 * byte to GenCommand, then stores both the framed bytes and the command byte on the pack. Settings
 * come from BMS.SystemCfgs groups at fixed indexes (8, 9, 11 and 12), so those indexes and the
 * Configs positions inside them must match how the settings model is laid out. SetParamSetting and
 * GetParamSetting fill the shared TaskManager queue with fifteen packs each. PACKAnalog turns a
 * received payload into per-pack voltages, temperatures, currents, capacities, SOC and SOH.
 */
namespace LorlaTec.Protocols._485Protocol
{
    using Model;
    using LorlaTec.Abstract;
    using LorlaTec.Enums;
    using LorlaTec.Interface;
    using LorlaTec.Model.Setting;
    using LorlaTec.Service;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public partial class DM_PACE_RS485_V15_1 : RS485Protocal
    {
        /// <summary>
        /// Builds every write pack from the current BmsInstance values and enqueues them in a fixed
        /// order. The status text starts at "(0/15)", which matches the fifteen packs queued here,
        /// so adding or removing a pack changes that total.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack pack1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack1);
            SendPack pack2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack2);
            SendPack pack3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack3);
            SendPack pack4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack4);
            SendPack pack5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack5);
            SendPack pack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack6);
            SendPack pack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack7);
            SendPack pack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack8);
            SendPack pack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack9);
            SendPack pack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack10);
            SendPack pack11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack11);
            SendPack pack12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack12);
            SendPack pack13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack13);
            SendPack pack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack14);
            SendPack pack15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// Queues fifteen read requests for BmsInstance.Adr with the status reset to "(0/15)". The
        /// order differs slightly from SetParamSetting: total over-discharge is read third and
        /// total over-charge fourth, while the write side sends them the other way round.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack pack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack1);
            SendPack pack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);
            SendPack pack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack3);
            SendPack pack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);
            SendPack pack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack5);
            SendPack pack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack6);
            SendPack pack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);
            SendPack pack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack8);
            SendPack pack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);
            SendPack pack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack10);
            SendPack pack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);
            SendPack pack12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack12);
            SendPack pack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack13);
            SendPack pack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack14);
            SendPack pack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// Sends an empty payload with command byte 0 and only the address varying.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Builds the same empty frame with command 0 as GetProtocolSerials; language,
        /// protocolType, start and end do not affect the bytes.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack pack = new SendPack();
            byte cmd = 0;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// The flag in Configs[0] picks the command, 0xFA when true and 0xF0 otherwise. The payload
        /// is the protocol string padded with NULs to 40 bytes, followed by the hold string padded
        /// to 6 bytes, for 46 bytes in total. For example "abc" becomes 3 ASCII bytes and 37 zeros.
        /// Longer strings are not cut, so they lengthen the payload. Encoding.ASCII writes '?' for
        /// characters outside ASCII, and a null string throws at the Length check.
        /// </summary>
        public override SendPack SetIPParameter(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = Instance.SystemCfgs[8].Configs[0].BValue ? (byte)0xFA : (byte)0xF0;
            string protocal = Instance.SystemCfgs[8].Configs[1].SetStrValue;
            string hold = Instance.SystemCfgs[8].Configs[2].SetStrValue;
            if (protocal.Length < 40)
            {
                protocal = protocal.PadRight(40, '\0');
            }
            if (hold.Length < 6)
            {
                hold = hold.PadRight(6, '\0');
            }
            byte[] holds = System.Text.Encoding.ASCII.GetBytes(hold);
            byte[] protocals = System.Text.Encoding.ASCII.GetBytes(protocal);
            List<byte> data = new List<byte>();
            data.AddRange(protocals);
            data.AddRange(holds);
            byte[] command = GenCommand(data.ToArray(), Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Takes the flag from BmsInstance rather than from a parameter, and pairs 0xFB with the
        /// write command 0xFA and 0xF1 with 0xF0. The flag must therefore match the one used when
        /// writing.
        /// </summary>
        public override SendPack GetIPParameter(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = BmsInstance.SystemCfgs[8].Configs[0].BValue ? (byte)0xFB : (byte)0xF1;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Packs three values from SystemCfgs[9] as big-endian 16-bit words, giving 6 bytes. Only
        /// the low 16 bits of each int survive: 300 becomes 0x01, 0x2C, while 70000 would be sent
        /// as 0x11, 0x70.
        /// </summary>
        public override SendPack SetSendIntervalOfBoard(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xF6;
            byte[] data = new byte[6];
            data[0] = (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue >> 8);
            data[1] = (byte)(int)Instance.SystemCfgs[9].Configs[0].SetValue;
            data[2] = (byte)((int)Instance.SystemCfgs[9].Configs[1].SetValue >> 8);
            data[3] = (byte)(int)Instance.SystemCfgs[9].Configs[1].SetValue;
            data[4] = (byte)((int)Instance.SystemCfgs[9].Configs[2].SetValue >> 8);
            data[5] = (byte)(int)Instance.SystemCfgs[9].Configs[2].SetValue;
            byte[] command = GenCommand(data, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Reads back the intervals written by SetSendIntervalOfBoard (0xF6), using 0xF7 with no
        /// payload.
        /// </summary>
        public override SendPack GetSendIntervalOfBoard(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xF7;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Requests with command 0xF5 and an empty payload.
        /// </summary>
        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xF5;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Sends one big-endian 16-bit value from SystemCfgs[11]. For example 1000 becomes 0x03,
        /// 0xE8, and anything above 65535 keeps only its low 16 bits.
        /// </summary>
        public override SendPack SetMileage(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xF8;
            byte[] data = new byte[2];
            data[0] = (byte)((int)Instance.SystemCfgs[11].Configs[0].SetValue >> 8);
            data[1] = (byte)(int)Instance.SystemCfgs[11].Configs[0].SetValue;
            byte[] command = GenCommand(data, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Reads with 0xF9, the counterpart of the 0xF8 write.
        /// </summary>
        public override SendPack GetMileage(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xF9;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Uses the same command byte 0xFC as GetCloudKey. The leading payload byte 0x02 marks a
        /// write, where 0x01 marks a read. After it come the terminal code padded with NULs to 10
        /// bytes and the serial code padded to 32, for 43 bytes in all when neither string is
        /// longer than its field.
        /// </summary>
        public override SendPack SetCloudKey(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xFC;
            List<byte> data = new List<byte>() { 0x02 };
            string terminalCode = Instance.SystemCfgs[12].Configs[0].SetStrValue;
            string serialCode = Instance.SystemCfgs[12].Configs[1].SetStrValue;
            if (terminalCode.Length < 10)
            {
                terminalCode = terminalCode.PadRight(10, '\0');
            }
            if (serialCode.Length < 32)
            {
                serialCode = serialCode.PadRight(32, '\0');
            }
            data.AddRange(System.Text.Encoding.ASCII.GetBytes(terminalCode));
            data.AddRange(System.Text.Encoding.ASCII.GetBytes(serialCode));
            byte[] command = GenCommand(data.ToArray(), Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Sends command 0xFC with the single sub-byte 0x01, the read form of the cloud key
        /// exchange.
        /// </summary>
        public override SendPack GetCloudKey(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xFC;
            byte[] data = new byte[1];
            data[0] = 0x01;
            byte[] command = GenCommand(data, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Sends command 0xFF with the single sub-byte 0x04.
        /// </summary>
        public override SendPack GetCalibrateSmallCurrent(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xFF;
            byte[] data = new byte[1];
            data[0] = 0x04;
            byte[] command = GenCommand(data, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Returns no pack, so callers get null here and must not enqueue or frame the result.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        /// <summary>
        /// Decodes the reply payload, with the pack count in bytes[1] and the pack records starting
        /// at bytes[2]. It returns null when isDM is false, when a multi-pack reply reports more
        /// than 32 packs, or when any read inside the try fails, for example on a truncated frame.
        /// adr is not read.
        /// </summary>
        public PACKAnalog PACKAnalog(byte[] bytes, bool _isFF, byte adr, int infoLen, bool isDM, bool isTN)
        {
            PACKAnalog result = new PACKAnalog();
            if (!isDM)
            {
                return null;
            }

            result.pkCount = 1;
            // In multi-pack (_isFF) mode the count comes from the reply, and a reported 0 is
            // treated as 1.
            if (_isFF)
            {
                result.pkCount = bytes[1];
                if (result.pkCount < 1)
                {
                    result.pkCount = 1;
                }
                if (result.pkCount > 32)
                {
                    return null;
                }
            }
            else
            {
                result.pkCount = 1;
                byte BatteryNum = bytes[1];
            }
            result.packs = new PACKData.PACKAnalogData[result.pkCount];
            // Drops the two header bytes. A bytes array shorter than 2 makes the array size
            // negative and throws here, outside the try, so the exception reaches the caller.
            byte[] newData = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, newData, 0, newData.Length);
            // index runs across the whole buffer, so each pack's record starts right after the
            // previous one and every field read must consume exactly its bytes.
            int index = 0;
            // Without _isFF the loop runs once and fills slot 0.
            for (int m = 0; m < ((_isFF) ? result.pkCount : 1); m++)
            {
                int n = _isFF ? m : 0;
                // With infoLen of 4 or less nothing is parsed, and the result comes back with its
                // pack entries still null.
                if (infoLen > 4)
                {
                    try
                    {
                        // Each record starts with a cell count followed by one big-endian 16-bit
                        // raw voltage per cell.
                        int BatteryNum = newData[index++];
                        result.packs[n] = new PACKData.PACKAnalogData();
                        result.packs[n].BatteryNum = BatteryNum;
                        result.packs[n].SingleBatteryVoltages = new double[BatteryNum];
                        for (int i = 0; i < BatteryNum; i++)
                        {
                            ushort singlevoltage = (ushort)(newData[index++] << 8);
                            singlevoltage += (ushort)newData[index++];
                            result.packs[n].SingleBatteryVoltages[i] = singlevoltage;
                        }
                        // Next comes a temperature count and then that many raw 16-bit readings,
                        // stored without scaling.
                        int TempNum = newData[index++];
                        result.packs[n].TemperatureNum = TempNum;
                        result.packs[n].Temperatures = new ushort[TempNum];
                        for (int i = 0; i < TempNum; i++)
                        {
                            ushort Temp = (ushort)(newData[index++] << 8);
                            Temp += (ushort)newData[index++];
                            result.packs[n].Temperatures[i] = Temp;
                        }
                        // The current is signed. Shifting the high byte into a short and then
                        // adding the low byte gives two's complement. For example 0xFF, 0x9C gives
                        // -256 + 156 = -100.
                        short packCurrent = (short)(newData[index++] << 8);
                        packCurrent += (short)newData[index++];
                        result.packs[n].PackCurrent = packCurrent;
                        ushort packAllvoltage = (ushort)(newData[index++] << 8);
                        packAllvoltage += (ushort)newData[index++];
                        result.packs[n].PackAllVoltage = packAllvoltage;
                        // Capacity fields are big-endian words scaled by 10. For example 0x01,
                        // 0xF4 = 500 becomes 5000.
                        int packRemainingCapacity = (ushort)(newData[index++] << 8);
                        packRemainingCapacity += (ushort)newData[index++];
                        packRemainingCapacity *= 10;
                        result.packs[n].PackRemainingCapacity = packRemainingCapacity;
                        // Skips one byte that sits between the remaining and full capacity fields.
                        index++;
                        int packFullyCapacity = (ushort)(newData[index++] << 8);
                        packFullyCapacity += (ushort)newData[index++];
                        packFullyCapacity *= 10;
                        result.packs[n].PackFullyCapacity = packFullyCapacity;
                        ushort cycles = (ushort)(newData[index++] << 8);
                        cycles += (ushort)newData[index++];
                        result.packs[n].Cycles = cycles;
                        double packDesignCapacity = (newData[index++] << 8);
                        packDesignCapacity += newData[index++];
                        packDesignCapacity *= 10;
                        result.packs[n].PackDesignCapacity = packDesignCapacity;
                        // SOC is capped at 100, so a raw 120 is stored as 100.
                        byte SOC = newData[index++];
                        if (SOC > 100)
                        {
                            SOC = 100;
                        }
                        ushort bmsSOC = SOC;
                        result.packs[n].SOC = bmsSOC;
                        double bmsSOH = 0; ;
                        // SOH is full capacity divided by design capacity times 100, using double
                        // division, then rounded. For example 4500 / 5000 gives 90. Fewer than 10
                        // cycles forces 100, and the result is clamped to 0 to 100. A design
                        // capacity of 0 leaves SOH at 0.
                        if (packDesignCapacity != 0)
                        {
                            bmsSOH = packFullyCapacity / packDesignCapacity * 100;
                            if (cycles < 10)
                            {
                                bmsSOH = 100;
                            }
                            if (bmsSOH < 0)
                            {
                                bmsSOH = 0;
                            }
                            if (bmsSOH > 100)
                            {
                                bmsSOH = 100;
                            }
                        }
                        ushort bmssoh = (ushort)Math.Round(bmsSOH, 0);
                        result.packs[n].SOH = bmssoh;
                        // Skips the byte after SOC before the model-specific tail.
                        index++;
                        // The TN tail holds up to seven optional fields in this order: TNSOC,
                        // RealSOC, real remaining and full capacity, CaliSOC, calibrated remaining
                        // and full capacity. Each field is read only if enough bytes remain, and
                        // missing ones keep their defaults. The checks measure against the whole
                        // buffer, so in a multi-pack reply the next pack's bytes count as
                        // available.
                        if (isTN)//加了字节 TN机型
                        {
                            if (newData.Count() >= index + 1)
                            {
                                byte newSOC = newData[index++];
                                if (newSOC > 100)
                                {
                                    newSOC = 100;
                                }
                                ushort bmsnewSOC = newSOC;
                                result.packs[n].TNSOC = bmsnewSOC;
                            }
                            if (newData.Count() >= index + 1)
                            {
                                byte newSOC = newData[index++];
                                if (newSOC > 100)
                                {
                                    newSOC = 100;
                                }
                                ushort bmsnewSOC = newSOC;
                                result.packs[n].RealSOC = bmsnewSOC;
                            }
                            if (newData.Count() >= index + 2)
                            {
                                int newpackRemainingCapacity = (ushort)(newData[index++] << 8);
                                newpackRemainingCapacity += (ushort)newData[index++];
                                newpackRemainingCapacity *= 10;
                                result.packs[n].RealRemainCapacity = newpackRemainingCapacity;
                            }
                            if (newData.Count() >= index + 2)
                            {
                                int newpackFullyCapacity = (ushort)(newData[index++] << 8);
                                newpackFullyCapacity += (ushort)newData[index++];
                                newpackFullyCapacity *= 10;
                                result.packs[n].RealFullyCapacity = newpackFullyCapacity;
                            }
                            if (newData.Count() >= index + 1)
                            {
                                byte newSOC = newData[index++];
                                if (newSOC > 100)
                                {
                                    newSOC = 100;
                                }
                                ushort bmsnewSOC = newSOC;
                                result.packs[n].CaliSOC = bmsnewSOC;
                            }
                            if (newData.Count() >= index + 2)
                            {
                                int newpackRemainingCapacity = (ushort)(newData[index++] << 8);
                                newpackRemainingCapacity += (ushort)newData[index++];
                                newpackRemainingCapacity *= 10;
                                result.packs[n].CaliRemainCapacity = newpackRemainingCapacity;
                            }
                            if (newData.Count() >= index + 2)
                            {
                                int newpackFullyCapacity = (ushort)(newData[index++] << 8);
                                newpackFullyCapacity += (ushort)newData[index++];
                                newpackFullyCapacity *= 10;
                                result.packs[n].CaliFullyCapacity = newpackFullyCapacity;
                            }
                        }
                        else
                        {
                            // Non-TN records end with a signed big-endian load current and have no
                            // length check. A short buffer throws and is caught below.
                            short LoadCurrent = (short)(newData[index++] << 8);
                            LoadCurrent += (short)newData[index++];
                            result.packs[n].LoadCurrent = LoadCurrent;
                        }
                    }
                    catch (Exception)
                    {
                        // Any decoding failure discards every pack already parsed and returns
                        // null, never a partial result.
                        return null;
                    }
                }
            }
            return result;
        }
    }
}
