/*
 * Builds the framed request packets this RS485 BMS protocol sends, and decodes the analog-data
 * reply of a parallel battery group. SetParamSetting and GetParamSetting each put fifteen write or
 * read packets for command codes 0x70 to 0x7E onto the shared TaskManager transfer queue, after
 * resetting the BMS status text to a 0/15 progress label. Every other builder passes a command
 * byte and a payload to GenCommand and stores both the framed bytes and the bare command byte in a
 * SendPack. Numbers in payloads go out high byte first, and text goes out as ASCII padded with NUL
 * characters. PACKAnalog moves one running index through the reply buffer and fills one
 * PACKAnalogData per pack.
 */
using System.Collections.Generic;
using System.Linq;
using Modbus.Device;
using System;
using System.IO.Ports;
using LorlaTec.Model;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using LorlaTec.Service;
using LorlaTec.Model.Setting;
using LorlaTec.Abstract;
using System.Text;
using System.Windows;
using LorlaTec.Enums;
using System.Timers;
using UnitsNet;
using System.Data;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// 485_2.0初版
    /// </summary>
    public partial class EM_PACE_RS485_NS_V16 : RS485Protocal
    {
        /// <summary>
        /// Builds each write packet from the current settings on BmsInstance and queues it in a
        /// fixed order from 0x70 to 0x7E, so the device receives the parameter groups in that
        /// order. The "(0/15)" status text matches the fifteen packets queued here.
        /// </summary>
        public override void SetParamSetting()
        {
            // The manager comes from the container, and its transfer queue is where every packet
            // below is placed for sending.
            TaskManager mgr = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(0/15)";
            SendPack pack0x70 = SetSingleOverChargeParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x70);

            SendPack pack0x71 = SetSingleOverDisChargeParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x71);

            SendPack pack0x72 = SetTotalOverChargeParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x72);

            SendPack pack0x73 = SetTotalOverDisChargeParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x73);

            SendPack pack0x74 = SetChargeOverCurrentParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x74);

            SendPack pack0x75 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x75);

            SendPack pack0x76 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x76);

            SendPack pack0x77 = SetFullParametersAndBatteryAlarm(BmsInstance);
            mgr.Transfer_Enqueue(pack0x77);

            SendPack pack0x78 = SetBatteryHighTemperatureParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x78);

            SendPack pack0x79 = SetBatteryLowTemperatureParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x79);

            SendPack pack0x7A = SetShortCircuitDelayParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x7A);

            SendPack pack0x7B = SetEqualizationParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x7B);

            SendPack pack0x7C = SetSingleHibernateParameter(BmsInstance);
            mgr.Transfer_Enqueue(pack0x7C);

            SendPack pack0x7D = SetMOSFETHighTemperatureParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x7D);

            SendPack pack0x7E = SetAmbientTemperatureParameters(BmsInstance);
            mgr.Transfer_Enqueue(pack0x7E);
        }

        /// <summary>
        /// Read counterpart of SetParamSetting: it queues fifteen request packets that carry only
        /// the device address, under a "Reading (0/15)" status. The 0x72 slot queues the total
        /// over-discharge read before the total over-charge read, in that order.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager mgr = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(0/15)";
            SendPack MSG0x70 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x70);

            SendPack MSG0x71 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x71);

            SendPack MSG0x72 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x72);

            SendPack MSG0x73 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x73);

            SendPack MSG0x74 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x74);

            SendPack MSG0x75 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x75);

            SendPack MSG0x76 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x76);

            SendPack MSG0x77 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x77);

            SendPack MSG0x78 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x78);

            SendPack MSG0x79 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x79);

            SendPack MSG0x7A = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x7A);

            SendPack MSG0x7B = GetEqualizationParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x7B);

            SendPack MSG0x7C = ReadSingleHibernateParameter(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x7C);

            SendPack MSG0x7D = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x7D);

            SendPack MSG0x7E = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            mgr.Transfer_Enqueue(MSG0x7E);
        }

        /// <summary>
        /// Command 0x00 with an empty payload; the framed bytes depend only on the address passed
        /// in.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// The language, protocol type and start/end arguments are not used here, so this returns
        /// the same 0x00 packet as GetProtocolSerials for the same address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack SetIPParameter(BMS Instance)
        {
            SendPack pack = new SendPack();
            // The flag in the first entry of system config group 8 picks between two command
            // codes. The read in GetIPParameter uses the same flag to pick 0xFB or 0xF1, so each
            // write/read pair stays matched.
            byte cmd = Instance.SystemCfgs[8].Configs[0].BValue ? (byte)0XFA : (byte)0XF0;
            var strIP = Instance.SystemCfgs[8].Configs[1].SetStrValue;
            var strPort = Instance.SystemCfgs[8].Configs[2].SetStrValue;
            // Strings shorter than 0x28 (40) characters are padded with NULs to a fixed field.
            // Longer strings are not cut, so the payload grows with them. For example, a
            // 12-character address gets 28 NULs appended.
            if (strIP.Length < 0x28)
            {
                strIP = strIP.PadRight(0x28, '\0');
            }
            // The port field is padded to 6 characters the same way. With a 40-byte address field
            // and a 4-character port padded to 6, the payload is 46 bytes.
            if (strPort.Length < 6)
            {
                strPort = strPort.PadRight(6, '\0');
            }
            byte[] ascs = Encoding.ASCII.GetBytes(strPort);
            byte[] ips = Encoding.ASCII.GetBytes(strIP);
            // The address bytes go first and the port bytes follow, so the device can split the
            // payload at the fixed 40-byte boundary.
            List<byte> data = new List<byte>();
            data.AddRange(ips);
            data.AddRange(ascs);
            byte[] command = GenCommand(data.ToArray(), Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetIPParameter(byte adr)
        {
            SendPack pack = new SendPack();
            // The flag is read from BmsInstance, not from an object tied to the adr argument, so
            // the code chosen follows the current instance's setting.
            byte cmd = BmsInstance.SystemCfgs[8].Configs[0].BValue ? (byte)0XFB : (byte)0XF1;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack SetSendIntervalOfBoard(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0XF6;
            byte[] cmddata = new byte[6];
            // Each of the three interval settings becomes two bytes, high byte first, after a cast
            // to int. Only the low 16 bits survive: for example, 300 becomes 0x01, 0x2C.
            cmddata[0] = (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue >> 8 & 0XFF);
            cmddata[1] = (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue & 0XFF);
            cmddata[2] = (byte)((int)Instance.SystemCfgs[9].Configs[1].SetValue >> 8 & 0XFF);
            cmddata[3] = (byte)((int)Instance.SystemCfgs[9].Configs[1].SetValue & 0XFF);
            cmddata[4] = (byte)((int)Instance.SystemCfgs[9].Configs[2].SetValue >> 8 & 0XFF);
            cmddata[5] = (byte)((int)Instance.SystemCfgs[9].Configs[2].SetValue & 0XFF);
            byte[] command = GenCommand(cmddata, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetSendIntervalOfBoard(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0XF7;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            SendPack pack = new SendPack();
            // Plain query with no payload.
            byte cmd = 0XF5;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack SetMileage(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0XF8;
            byte[] cmddata = new byte[2];
            // The mileage setting is split into two big-endian bytes the same way. For example,
            // 1000 becomes 0x03, 0xE8, and values above 65535 lose their upper bits.
            cmddata[0] = (byte)((int)Instance.SystemCfgs[11].Configs[0].SetValue >> 8 & 0XFF);
            cmddata[1] = (byte)((int)Instance.SystemCfgs[11].Configs[0].SetValue & 0XFF);
            byte[] command = GenCommand(cmddata, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetMileage(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0XF9;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack SetCloudKey(BMS Instance)
        {
            SendPack pack = new SendPack();
            // The same command code 0xFC serves both writing and reading the cloud key. The first
            // payload byte tells them apart: 0x02 here for a write and 0x01 in GetCloudKey for a
            // read.
            byte cmd = 0XFC;
            List<byte> data = new List<byte>() { 0x02 };
            //各参数判断长度
            string Id = Instance.SystemCfgs[12].Configs[0].SetStrValue;
            string Key = Instance.SystemCfgs[12].Configs[1].SetStrValue;
            // The ID is padded with NULs to 10 characters and the key to 32. When both fit, the
            // payload is 1 + 10 + 32 = 43 bytes, in the order selector, ID, key.
            if (Id.Length < 10)
            {
                Id = Id.PadRight(10, '\0');
            }
            if (Key.Length < 32)
            {
                Key = Key.PadRight(32, '\0');
            }
            data.AddRange(Encoding.ASCII.GetBytes(Id));
            data.AddRange(Encoding.ASCII.GetBytes(Key));
            byte[] command = GenCommand(data.ToArray(), Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetCloudKey(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0XFC;
            byte[] cmddata = new byte[1];
            cmddata[0] = 0X01;
            byte[] command = GenCommand(cmddata, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetCalibrateSmallCurrent(byte adr)
        {
            SendPack pack = new SendPack();
            // Command 0xFF with sub-code 0x04 as its single payload byte.
            byte cmd = 0XFF;
            byte[] cmddata = new byte[1];
            cmddata[0] = 0X04;
            byte[] command = GenCommand(cmddata, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        #region 并机模拟器的解析
        /// <summary>
        /// Returns null when isDM is false, when the reported pack count is above 32, or when
        /// reading the buffer runs past its end. The first two bytes of the buffer are never part
        /// of a pack record. When _isFF is set, bytes[1] holds the pack count; otherwise exactly
        /// one pack is parsed.
        /// </summary>
        public PACKAnalog PACKAnalog(byte[] bytes, bool _isFF, byte adr, int infoLen, bool isDM, bool isTN)
        {
            PACKAnalog pack = new PACKAnalog();

            if (!isDM)
            {
                return null;
            }
            pack.pkCount = 1;
            if (_isFF)
            {
                // A count of 0 is raised to 1, so at least one record is always attempted. Counts
                // above 32 reject the whole reply.
                pack.pkCount = bytes[1];
                //并机数量处理
                if (pack.pkCount < 1)
                {
                    pack.pkCount = 1;
                }
                if (pack.pkCount > 32)
                {
                    return null;
                }
            }
            else
            {
                pack.pkCount = 1;
            }
            pack.packs = new PACKAnalogData[pack.pkCount];
            // Pack data starts at offset 2 in both modes, so dat indexes from the first pack
            // record.
            byte[] dat = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, dat, 0, dat.Length);
            // One cursor is shared by all packs, so each record must be consumed byte for byte.
            // Any field read too many or too few shifts every later pack.
            int sindex = 0;

            for (int i = 0; i < pack.pkCount; i++)
            {
                // Without _isFF the count is 1, so i is already 0 and both branches fill slot 0.
                int index = _isFF ? i : 0;
                // When infoLen is 4 or less, no record is read and the returned object keeps null
                // entries in packs.
                if (infoLen > 4)
                {
                    try
                    {
                        //电池串数
                        int count = dat[sindex++];
                        pack.packs[index] = new PACKAnalogData();
                        pack.packs[index].BatteryNum = count;
                        //电池电压
                        pack.packs[index].SingleBatteryVoltages = new double[count];
                        for (int ii = 0; ii < count; ii++)
                        {
                            // C# evaluates operands left to right, so the first increment reads
                            // the high byte. For example, 0x0C then 0x0E4 gives 3300, which is
                            // stored raw with no scaling.
                            var value = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                            pack.packs[index].SingleBatteryVoltages[ii] = value;
                        }
                        //温度个数
                        int tCount = dat[sindex++];
                        pack.packs[index].TemperatureNum = tCount;
                        pack.packs[index].Temperatures = new ushort[tCount];
                        for (int ii = 0; ii < tCount; ii++)
                        {
                            var value = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                            pack.packs[index].Temperatures[ii] = (ushort)value;
                        }
                        //电池电流
                        var current = (short)((dat[sindex++] << 8) + dat[sindex++]);
                        pack.packs[index].PackCurrent = current;
                        //电池总电压
                        var pVoltage = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                        pack.packs[index].PackAllVoltage = pVoltage;
                        //剩余容量mah
                        var rCapcity = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                        // Raw capacity is multiplied by 10. For example, a raw value of 500 is
                        // stored as 5000.
                        rCapcity *= 10;
                        pack.packs[index].PackRemainingCapacity = rCapcity;
                        //soc
                        sindex++;
                        //实际容量
                        var tCapcity = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                        // The single byte before this field, the first SOC byte, was skipped
                        // unread. This full-capacity value is scaled by 10 like the remaining
                        // capacity.
                        tCapcity *= 10;
                        pack.packs[index].PackFullyCapacity = tCapcity;
                        //循环次数
                        var cycle = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                        pack.packs[index].Cycles = cycle;
                        //额定容量
                        double fullCap = (dat[sindex++] << 8) + dat[sindex++];
                        fullCap *= 10;
                        pack.packs[index].PackDesignCapacity = fullCap;
                        //Soc 
                        byte Soc = dat[sindex++];
                        // SOC bytes above 100 are clamped to 100. The TN fields below follow the
                        // same rule.
                        if (Soc > 100)
                        {
                            Soc = 100;
                        }
                        ushort soc = Soc;
                        pack.packs[index].SOC = soc;
                        //soh
                        double s = 0;
                        // SOH is full capacity divided by design capacity, times 100. For example,
                        // 4800 / 5000 gives 96. Fewer than 10 cycles forces 100, the result is
                        // kept within 0 to 100, and a design capacity of 0 leaves SOH at 0.
                        if (fullCap != 0)
                        {
                            s = tCapcity / fullCap * 100;
                            if (cycle < 10)
                            {
                                s = 100;
                            }
                            if (s < 0)
                            {
                                s = 0;
                            }
                            if (s > 100)
                            {
                                s = 100;
                            }
                        }

                        // Math.Round with no mode rounds halves to even, so 96.5 becomes 96 and
                        // 97.5 becomes 98.
                        ushort soh = (ushort)Math.Round(s, 0);
                        pack.packs[index].SOH = soh;
                        //状态
                        sindex++;

                        // A status byte after SOH is skipped unread. In TN mode each extended
                        // field is read only if enough bytes remain: ">= sindex + 1" checks for
                        // one byte and ">= sindex + 2" for two. A reply that ends early therefore
                        // leaves the later fields unset instead of failing.
                        if (isTN)
                        {
                            //扩展的SOC
                            if (dat.Count() >= sindex + 1)
                            {
                                byte Tsoc = dat[sindex++];
                                if (Tsoc > 100)
                                {
                                    Tsoc = 100;
                                }
                                ushort tsoc = Tsoc;
                                pack.packs[index].TNSOC = tsoc;
                            }
                            if (dat.Count() >= sindex + 1)
                            {
                                //扩展的RealSOC
                                byte Rsoc = dat[sindex++];
                                if (Rsoc > 100)
                                {
                                    Rsoc = 100;
                                }
                                ushort rsoc = Rsoc;
                                pack.packs[index].RealSOC = rsoc;
                            }


                            if (dat.Count() >= sindex + 2)
                            {
                                // The real remaining and full capacities are big-endian words
                                // scaled by 10, the same as the base capacities.
                                int RealRemainCapcity = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                                RealRemainCapcity *= 10;
                                pack.packs[index].RealRemainCapacity = RealRemainCapcity;
                            }
                            if (dat.Count() >= sindex + 2)
                            {
                                int RealFCapcity = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                                RealFCapcity *= 10;
                                pack.packs[index].RealFullyCapacity = RealFCapcity;
                            }

                            if (dat.Count() >= sindex + 1)
                            {
                                // The calibrated SOC is clamped to 100, and the two calibrated
                                // capacities after it are scaled by 10.
                                byte calSoc = dat[sindex++];
                                if (calSoc > 100)
                                {
                                    calSoc = 100;
                                }
                                ushort CaliSocv = calSoc;
                                pack.packs[index].CaliSOC = CaliSocv;
                            }
                            if (dat.Count() >= sindex + 2)
                            {
                                int CaliRemainCapcity = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                                CaliRemainCapcity *= 10;
                                pack.packs[index].CaliRemainCapacity = CaliRemainCapcity;
                            }
                            if (dat.Count() >= sindex + 2)
                            {
                                int CaliCFCapcity = (ushort)(dat[sindex++] << 8) + dat[sindex++];
                                CaliCFCapcity *= 10;
                                pack.packs[index].CaliFullyCapacity = CaliCFCapcity;
                            }
                        }
                        else 
                        {
                            // Without TN, a signed load current follows the status byte. This read
                            // has no length check, so a short buffer throws and the whole reply is
                            // rejected.
                            var loadCurrent = (short)((dat[sindex++] << 8) + dat[sindex++]);
                            pack.packs[index].LoadCurrent = loadCurrent;
                        }

                    }
                    catch (Exception)
                    {
                        // Any out-of-range read in any pack discards the packs already parsed and
                        // returns null.
                        return null;
                    }
                }
            }
            // On success this holds pkCount entries. Entries stay null only when infoLen is 4 or
            // less.
            return pack;


        }
        #endregion
    }
}
