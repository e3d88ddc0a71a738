/*
 * Builds the outgoing RS485 request frames for this BMS protocol and decodes its pack analog
 * reply. Parameter writes and reads are queued as fifteen separate frames on the TaskManager
 * resolved from BootStrapper, each built by a per-group method from the current BmsInstance or its
 * address. The IP, send-interval, mileage and cloud-key commands take their values from fixed
 * SystemCfgs groups (8, 9, 11 and 12). The frame builders pass payload, address and command byte
 * to GenCommand and return the frame in a SendPack together with that command byte. PACKAnalog
 * walks a reply with one running offset and returns null when the data is not DM, claims more than
 * 32 packs or runs out mid-record.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class DM_PACE_RS485_V15 : RS485Protocal
    {
        #region 参数配置设置
        /// <summary>
        /// Only queues frames and sends nothing itself. The status text starts at (0/15) to match
        /// the fifteen groups enqueued below. Each Set... method is called here, when the batch is
        /// queued, with the BmsInstance as it stands at that moment.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();

            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(0/15)";

            taskManager.Transfer_Enqueue(SetSingleOverChargeParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetSingleOverDisChargeParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetTotalOverChargeParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetTotalOverDisChargeParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetChargeOverCurrentParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetDisChargeOverCurrent1Parameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetDisChargeOverCurrent2Parameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetFullParametersAndBatteryAlarm(BmsInstance));
            taskManager.Transfer_Enqueue(SetBatteryHighTemperatureParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetBatteryLowTemperatureParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetShortCircuitDelayParameters(BmsInstance));//短路保护
            taskManager.Transfer_Enqueue(SetEqualizationParameters(BmsInstance));//均衡
            taskManager.Transfer_Enqueue(SetSingleHibernateParameter(BmsInstance));//单体休眠参数
            taskManager.Transfer_Enqueue(SetMOSFETHighTemperatureParameters(BmsInstance));//MOSFET高温
            taskManager.Transfer_Enqueue(SetAmbientTemperatureParameters(BmsInstance));//环境高温
        }
        #endregion

        #region 参数读取
        /// <summary>
        /// Mirrors SetParamSetting with fifteen read requests addressed by BmsInstance.Adr. The two
        /// total-voltage groups are queued with over-discharge before over-charge, the reverse of
        /// the write order. Equalization is read through GetEqualizationParameters.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();

            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(0/15)";

            taskManager.Transfer_Enqueue(ReadSingleOverChargeParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadSingleOverDisChargeParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadTotalOverDisChargeParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadTotalOverChargeParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadChargeOverCurrentParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadFullParametersAndBatteryAlarm(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadBatteryHighTemperatureParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadBatteryLowTemperatureParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadShortCircuitDelayParameters(BmsInstance.Adr));//短路保护
            taskManager.Transfer_Enqueue(GetEqualizationParameters(BmsInstance.Adr));//均衡
            taskManager.Transfer_Enqueue(ReadSingleHibernateParameter(BmsInstance.Adr));//单体休眠参数
            taskManager.Transfer_Enqueue(ReadMOSFETHighTemperatureParameters(BmsInstance.Adr));//MOSFET高温
            taskManager.Transfer_Enqueue(ReadAmbientTemperatureParameters(BmsInstance.Adr));//环境高温
        }
        #endregion

        #region 获取所有单节序列号
        /// <summary>
        /// Sends command byte 0x00 with an empty payload; GetProtocolNames below builds the
        /// identical frame.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte Cmd = 0x00;
            var temp = GenCommand(new byte[0], adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        #endregion

        #region 获取所有名称
        /// <summary>
        /// language, protocolType, start and end are not used, so every call yields the same frame
        /// as GetProtocolSerials for the same adr.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack pack = new SendPack();
            byte Cmd = 0x00;
            var temp = GenCommand(new byte[0], adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;

        }
        #endregion

        #region 专有参数设置--- 595，不兼容
        public override SendPack GetSpecialPara(byte adr)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 获取被动均衡状态
        public override SendPack GetSoldershtsStatus(byte adr)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 设置被动均衡状态
        public override SendPack SetSoldershtsStatus(BMS bms)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 校准参数的获取,------595，不兼容
        public override SendPack GetCalibrationParameters(byte adr)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 校准采样，进入校准工步----595，不兼容
        public override SendPack SetCalibrationParameters(BMS bms)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 低压下电参数设置  --- 595，不兼容
        public override SendPack SetLowBatteryCutOffParameters(BMS bms)
        {
            throw new NotImplementedException();
        }
        public override SendPack GetLowBatteryCutOffParameters(byte adr)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region 高压下电参数
        public override SendPack SetHighBatteryCutOffParameters(BMS bms)
        {
            throw new NotImplementedException();
        }
        public override SendPack GetHighBatteryCutOffParameters(byte adr)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IP参数设置
        /// <summary>
        /// The command byte follows the flag in SystemCfgs[8].Configs[0]: 0xFA when true, 0xF0 when
        /// false. GetIPParameter uses the same flag to pick its read byte. When both strings fit
        /// their widths the payload is 40 + 6 = 46 bytes.
        /// </summary>
        public override SendPack SetIPParameter(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte Cmd = (byte)(Instance.SystemCfgs[8].Configs[0].BValue ? 0xFA : 0xF0);
            string cloudkey1 = Instance.SystemCfgs[8].Configs[1].SetStrValue;
            string cloudkey2 = Instance.SystemCfgs[8].Configs[2].SetStrValue;
            //阿里云秘钥 最大40字节
            if (cloudkey1.Length < 40)
            {
                // For example "abc" becomes "abc" followed by 37 NUL characters; a key of 40 or
                // more characters keeps its own length, which moves where the 6-byte identifier
                // starts.
                cloudkey1 = cloudkey1.PadRight(40, '\0');//长度不足补零
            }
            //产品标识 最大6字节
            if (cloudkey2.Length < 6)
            {
                cloudkey2 = cloudkey2.PadRight(6, '\0');//长度不足补零
            }
            // Encoding.ASCII writes one byte per character and turns any non-ASCII character into
            // '?', so byte count equals character count.
            byte[] keyprodect = System.Text.Encoding.ASCII.GetBytes(cloudkey2);
            byte[] cloudkeys = System.Text.Encoding.ASCII.GetBytes(cloudkey1);
            List<byte> list = new List<byte>();
            // The 40-byte key goes first and the 6-byte identifier second, even though the
            // identifier was encoded first.
            list.AddRange(cloudkeys);
            list.AddRange(keyprodect);
            var temp = GenCommand(list.ToArray(), Instance.Adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        public override SendPack GetIPParameter(byte adr)
        {
            SendPack pack = new SendPack();
            // The flag is read from BmsInstance rather than from anything tied to adr, so the read
            // byte (0xFB or 0xF1) follows the current instance's mode whatever address is passed.
            byte Cmd = (byte)(BmsInstance.SystemCfgs[8].Configs[0].BValue ? 0xFB : 0xF1);
            var temp = GenCommand(new byte[0], adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        #endregion

        #region 设置上传通道的发送间隔
        public override SendPack SetSendIntervalOfBoard(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte Cmd = 0xF6;
            byte[] bytes = new byte[6];
            // Each of the three values in SystemCfgs[9] is cast to int and sent as a big-endian
            // 16-bit pair: 300 gives 0x01, 0x2C. Only the low 16 bits are kept, so 70000 would go
            // out as 4464.
            bytes[0] = (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue >> 8);
            bytes[1] = (byte)(int)Instance.SystemCfgs[9].Configs[0].SetValue;
            bytes[2] = (byte)((int)Instance.SystemCfgs[9].Configs[1].SetValue >> 8);
            bytes[3] = (byte)(int)Instance.SystemCfgs[9].Configs[1].SetValue;
            bytes[4] = (byte)((int)Instance.SystemCfgs[9].Configs[2].SetValue >> 8);
            bytes[5] = (byte)(int)Instance.SystemCfgs[9].Configs[2].SetValue;
            var temp = GenCommand(bytes, Instance.Adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        public override SendPack GetSendIntervalOfBoard(byte adr)
        {
            SendPack pack = new SendPack();
            // 0xF7 is the read counterpart of the 0xF6 write above and carries no payload.
            byte Cmd = 0xF7;
            var temp = GenCommand(new byte[0], adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        #endregion

        #region 获取骑行卫星数
        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            SendPack pack = new SendPack();
            // Empty-payload request with command byte 0xF5.
            byte Cmd = 0xF5;
            var temp = GenCommand(new byte[0], adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }

        #endregion

        #region 设置里程
        public override SendPack SetMileage(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte Cmd = 0xF8;
            byte[] bytes = new byte[2];
            // The mileage from SystemCfgs[11].Configs[0] goes out high byte first as one 16-bit
            // value, so only 0 to 65535 survives intact; 1000 becomes 0x03, 0xE8.
            bytes[0] = (byte)((int)Instance.SystemCfgs[11].Configs[0].SetValue >> 8);
            bytes[1] = (byte)(int)Instance.SystemCfgs[11].Configs[0].SetValue;
            var temp = GenCommand(bytes, Instance.Adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        public override SendPack GetMileage(byte adr)
        {
            SendPack pack = new SendPack();
            // 0xF9 is the read counterpart of 0xF8 and carries no payload.
            byte Cmd = 0xF9;
            var temp = GenCommand(new byte[0], adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        #endregion

        #region 设置云端秘钥
        /// <summary>
        /// Read and write share command 0xFC; the leading sub-byte 0x02 marks this as the write
        /// form, while GetCloudKey sends 0x01.
        /// </summary>
        public override SendPack SetCloudKey(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte Cmd = 0xFC;
            //产品密钥
            List<byte> Keys = new List<byte> { 0x02 };
            string cloudkey1 = Instance.SystemCfgs[12].Configs[0].SetStrValue;
            string cloudkey2 = Instance.SystemCfgs[12].Configs[1].SetStrValue;

            //DeviceId 最大10字节
            if (cloudkey1.Length < 10)
            {
                // With both strings within their limits the payload is 1 + 10 + 32 = 43 bytes;
                // longer strings are not cut down and are sent in full.
                cloudkey1 = cloudkey1.PadRight(10, '\0');//长度不足补零
            }
            //DeviceSecret 最大32字节
            if (cloudkey2.Length < 32)
            {
                cloudkey2 = cloudkey2.PadRight(32, '\0');//长度不足补零
            }
            Keys.AddRange(System.Text.Encoding.ASCII.GetBytes(cloudkey1));
            Keys.AddRange(System.Text.Encoding.ASCII.GetBytes(cloudkey2));

            var temp = GenCommand(Keys.ToArray(), Instance.Adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        public override SendPack GetCloudKey(byte adr)
        {
            SendPack pack = new SendPack();
            byte Cmd = 0xFC;
            // Sub-byte 0x01 selects the read form of the shared 0xFC command.
            byte[] bytes = new byte[] { 0x01 };
            var temp = GenCommand(bytes, adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }
        #endregion

        public override SendPack GetCalibrateSmallCurrent(byte adr)
        {
            SendPack pack = new SendPack();
            byte Cmd = 0xFF;//自校准
            // Sub-byte 0x04 under command 0xFF; this method only builds the frame.
            byte[] bytes = new byte[] { 0x04 };
            var temp = GenCommand(bytes, adr, Cmd);
            pack.Command = temp;
            pack.Cmd = Cmd;
            return pack;
        }

        #region 弃用
        public override int Connect(int canindex, int baudrate)
        {
            throw new NotImplementedException();
        }

        public override int ModbusPolling()
        {
            throw new NotImplementedException();
        }

        public override int CANPolling(uint id)
        {
            throw new NotImplementedException();
        }

        public override void AnalyseData(CAN_OBJ rPack)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region 获取当前Pack中板子软件版本

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
        #endregion

        #region 充电MOS管控制
        public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region 放电MOS管控制
        public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }

        #endregion
        public override SendPack GetMCUInfo(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The 20S balance block's flags, one per cell, as BalanceStatus_20S holds them
        /// (DM_PACE_RS485_V15_1 and EM_PACE_RS485_NS_V16 read that block the same way).
        /// </summary>
        private bool?[] BalancedStatus2ArrayBig(bool?[] states)
        {
            return states;
        }

        /// <summary>
        /// Reads bytes[1] as the pack count in FF mode, then from bytes[2] one record per pack.
        /// Each record is: cell count, that many 16-bit cell voltages, temperature count, that many
        /// 16-bit temperatures, current, total voltage, remaining capacity, an SOC byte, full
        /// capacity, cycles, design capacity, a second SOC byte and a fault byte. Then come either
        /// the optional TN fields or a load current. All 16-bit fields are big-endian. infoLen must
        /// exceed 4 for any record to be parsed.
        /// </summary>
        public PACKAnalog PACKAnalog(byte[] bytes, bool _isFF, byte adr, int infoLen, bool isDM, bool isTN)
        {
            PACKAnalog pack = new PACKAnalog();
            if (!isDM)
            {
                return null;
            }
            pack.pkCount = 1;
            // In FF mode bytes[1] is the pack count: 0 is raised to 1, and anything above 32 makes
            // the whole result null.
            if (_isFF)
            {
                pack.pkCount = bytes[1];
                if (pack.pkCount < 1)
                    pack.pkCount = 1;
                if (pack.pkCount > 32)
                    return null;
            }
            else
            {
                pack.pkCount = 1;
                byte num1 = bytes[1];
            }

            // Both branches above read bytes[1], so a reply shorter than two bytes throws there,
            // outside the try block, and the caller gets the exception rather than null.
            pack.packs = new PACKData.PACKAnalogData[pack.pkCount];
            byte[] res = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, res, 0, res.Length);
            int pksize = res.Length / pack.pkCount;
            // offset is not reset per pack, so in FF mode the records are read back to back from
            // the one res buffer.
            int offset = 0;
            for (int _p = 0; _p < pack.pkCount; _p++)
            {
                // Outside FF mode pkCount is 1, so p is 0 either way.
                int p = _isFF ? _p : 0;
                if (infoLen > 4)
                {
                    // Any read past the end of res throws IndexOutOfRangeException. The catch
                    // turns that into a null result for the whole reply, dropping packs already
                    // decoded.
                    try
                    {
                        int cellCount = res[offset++];
                        pack.packs[p] = new PACKData.PACKAnalogData();
                        pack.packs[p].BatteryNum = cellCount;
                        pack.packs[p].SingleBatteryVoltages = new double[cellCount];

                        for (int i = 0; i < cellCount; i++)
                        {
                            // C# evaluates the left operand first, so the first byte is the high
                            // byte: 0x0C, 0xE4 gives 3300 mV.
                            ushort value = (ushort)((res[offset++] << 8) + res[offset++]);//单位 mV
                            pack.packs[p].SingleBatteryVoltages[i] = value;
                        }

                        int temperatureCount = res[offset++];
                        pack.packs[p].TemperatureNum = temperatureCount;
                        pack.packs[p].Temperatures = new ushort[temperatureCount];

                        for (int i = 0; i < temperatureCount; i++)
                        {
                            // Temperatures are stored as the raw unsigned 16-bit values, with no
                            // offset or scaling applied here.
                            ushort value = (ushort)((res[offset++] << 8) + res[offset++]);
                            pack.packs[p].Temperatures[i] = value;
                        }

                        // The cast to short makes the top bit the sign: 0xFF, 0x38 sums to 65336,
                        // which becomes -200 mA.
                        short packCurrent = (short)((res[offset++] << 8) + res[offset++]);//单位mA
                        pack.packs[p].PackCurrent = packCurrent;

                        ushort packVoltage = (ushort)((res[offset++] << 8) + res[offset++]);
                        pack.packs[p].PackAllVoltage = packVoltage;

                        int remainingCapacity = (ushort)((res[offset++] << 8) + res[offset++]);
                        // For example 0x01, 0xF4 is 500, stored as 5000 mAh.
                        remainingCapacity = remainingCapacity * 10;//单位10mAh
                        pack.packs[p].PackRemainingCapacity = remainingCapacity;

                        // This SOC byte is read only to advance the offset; the SOC stored below
                        // comes from the later byte packSoc.
                        int soc = res[offset++];

                        int fullCapacity = (ushort)((res[offset++] << 8) + res[offset++]);
                        fullCapacity = fullCapacity * 10;//单位10mAh
                        pack.packs[p].PackFullyCapacity = fullCapacity;

                        ushort cycles = (ushort)((res[offset++] << 8) + res[offset++]);
                        pack.packs[p].Cycles = cycles;

                        // A double is kept here so that fullCapacity / designNum below is
                        // floating-point division rather than integer division.
                        double designNum = (res[offset++] << 8) + res[offset++];
                        designNum = designNum * 10;//单位10mAh
                        pack.packs[p].PackDesignCapacity = designNum;

                        byte packSoc = res[offset++];
                        // A reported value above 100 is clamped to 100 before it becomes SOC.
                        if (packSoc > 100)
                        {
                            packSoc = 100;
                        }
                        pack.packs[p].SOC = packSoc;

                        double soh = 0;

                        // SOH is full capacity over design capacity as a percentage. Full 5000 and
                        // design 6000 (both ×10) give 50000 / 60000 × 100 = 83.33, stored as 83.
                        // Fewer than 10 cycles forces 100, and a design capacity of 0 leaves SOH
                        // at 0.
                        if (designNum != 0)
                        {
                            soh = fullCapacity / designNum * 100;

                            if (cycles < 10)
                            {
                                soh = 100;
                            }
                            if (soh < 0)
                                soh = 0;
                            if (soh > 100)
                                soh = 100;
                        }

                        pack.packs[p].SOH = (ushort)Math.Round(soh, 0);
                        int fault = res[offset++];

                        // TN replies carry up to seven optional fields after the fault byte
                        // instead of a load current. Each field is length-checked on its own, so
                        // with one byte left after RealSOC the two 2-byte fields are skipped and
                        // that byte is taken as CaliSOC.
                        if (isTN)
                        {
                            // Count() >= offset + 1 means index offset is still inside res; the
                            // 2-byte fields below need offset + 2.
                            if (res.Count() >= offset + 1)
                            {
                                byte tnSoc = res[offset++];
                                if (tnSoc > 100)
                                {
                                    tnSoc = 100;
                                }
                                pack.packs[p].TNSOC = tnSoc;//国标SOC
                            }
                            if (res.Count() >= offset + 1)
                            {
                                byte realSoc = res[offset++];
                                if (realSoc > 100)
                                {
                                    realSoc = 100;
                                }
                                pack.packs[p].RealSOC = realSoc;
                            }

                            if (res.Count() >= offset + 2)
                            {
                                // Scaled by 10 like the other capacities: 0x03, 0xE8 is 1000,
                                // stored as 10000.
                                int realRemainCapacity = (ushort)((res[offset++] << 8) + res[offset++]);
                                realRemainCapacity = realRemainCapacity * 10;
                                pack.packs[p].RealRemainCapacity = realRemainCapacity;

                            }
                            if (res.Count() >= offset + 2)
                            {
                                int realFullCapacity = (ushort)((res[offset++] << 8) + res[offset++]);
                                realFullCapacity = realFullCapacity * 10;
                                pack.packs[p].RealFullyCapacity = realFullCapacity;
                            }

                            if (res.Count() >= offset + 1)
                            {
                                byte caliSoc = res[offset++];
                                if (caliSoc > 100)
                                {
                                    caliSoc = 100;
                                }
                                pack.packs[p].CaliSOC = caliSoc;//校准后SOC
                            }
                            if (res.Count() >= offset + 2)
                            {
                                int caliRemainCapacity = (ushort)((res[offset++] << 8) + res[offset++]);
                                caliRemainCapacity = caliRemainCapacity * 10;
                                pack.packs[p].CaliRemainCapacity = caliRemainCapacity;
                            }
                            if (res.Count() >= offset + 2)
                            {
                                int caliFullCapacity = (ushort)((res[offset++] << 8) + res[offset++]);
                                caliFullCapacity = caliFullCapacity * 10;
                                pack.packs[p].CaliFullyCapacity = caliFullCapacity;

                            }

                        }
                        else
                        {
                            // Non-TN replies end with a signed 16-bit load current. It is not
                            // length-checked like the TN fields, so a missing pair sends the reply
                            // to the catch and yields null.
                            short loadCurrent = (short)((res[offset++] << 8) + res[offset++]);
                            pack.packs[p].LoadCurrent = loadCurrent;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            // Returned even when infoLen is 4 or less, in which case every packs entry is still
            // null.
            return pack;
        }

    }
}
