/*
 * Builds request packets for a battery management unit over RS-232 and decodes its analog-data
 * reply. SetParamSetting and GetParamSetting each resolve the shared TaskManager, set
 * BmsInstance.ReadStatu to a localized progress string, and queue fifteen write or read packets in
 * a fixed order. GetProtocolSerials and GetProtocolNames both produce a command-0 packet with an
 * empty payload, framed by GenCommand for the given address. PACKAnalog walks a reply buffer field
 * by field to fill one PACKAnalogData per pack, deriving SOC and SOH from the capacity fields, and
 * returns null when the reply cannot be parsed.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V11 : RS232Protocal
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // Packets are handed to Transfer_Enqueue one at a time in the order written here, so
            // reordering these calls changes the order in which the TaskManager receives them.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The (0/15) suffix matches the fifteen packets queued below; adding or removing a
            // packet means changing this total as well.
            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";//写入中
            // Each Set method takes its values from BmsInstance; the method called, not the local
            // variable name, decides which parameter group a packet carries.
            SendPack totalOverChargeParameters = SetSingleOverChargeParameters(this.BmsInstance);//电池充电过压
            taskManager.Transfer_Enqueue(totalOverChargeParameters);

            SendPack totalOverDisChargeParameters = SetSingleOverDisChargeParameters(this.BmsInstance);//电池放电过压
            taskManager.Transfer_Enqueue(totalOverDisChargeParameters);

            SendPack chargeOverVoltageParameters = SetTotalOverChargeParameters(this.BmsInstance);//电池充电保护电压
            taskManager.Transfer_Enqueue(chargeOverVoltageParameters);

            SendPack chargeReleaseVoltageParameters = SetTotalOverDisChargeParameters(this.BmsInstance);//电池放电保护电压
            taskManager.Transfer_Enqueue(chargeReleaseVoltageParameters);


            SendPack dischargeOverVoltageParameters = SetChargeOverCurrentParameters(this.BmsInstance);//充电过流
            taskManager.Transfer_Enqueue(dischargeOverVoltageParameters);

            SendPack dischargeReleaseVoltageParameters = SetDisChargeOverCurrent1Parameters(this.BmsInstance);//放电过流1
            taskManager.Transfer_Enqueue(dischargeReleaseVoltageParameters);

            SendPack singlePressureDifferenceParameters = SetDisChargeOverCurrent2Parameters(this.BmsInstance);//放电过流2
            taskManager.Transfer_Enqueue(singlePressureDifferenceParameters);

            SendPack singlePressureDifferenceReleaseParameters = SetFullParametersAndBatteryAlarm(BmsInstance);//充满容量及电池告警
            taskManager.Transfer_Enqueue(singlePressureDifferenceReleaseParameters);

            SendPack chargeOverTemperatureParameters = SetBatteryHighTemperatureParameters(this.BmsInstance);//电池高温保护
            taskManager.Transfer_Enqueue(chargeOverTemperatureParameters);

            SendPack chargeOverTemperatureReleaseParameters = SetBatteryLowTemperatureParameters(this.BmsInstance);//电池低温保护
            taskManager.Transfer_Enqueue(chargeOverTemperatureReleaseParameters);

            SendPack dischargeOverTemperatureParameters = SetShortCircuitDelayParameters(this.BmsInstance);//电池短路保护
            taskManager.Transfer_Enqueue(dischargeOverTemperatureParameters);

            SendPack dischargeOverTemperatureReleaseParameters = SetEqualizationParameters(this.BmsInstance);//均衡功能
            taskManager.Transfer_Enqueue(dischargeOverTemperatureReleaseParameters);

            SendPack batteryOverTemperatureParameters = SetSingleHibernateParameter(this.BmsInstance);//单体休眠电压
            taskManager.Transfer_Enqueue(batteryOverTemperatureParameters);

            SendPack batteryOverTemperatureReleaseParameters = SetMOSFETHighTemperatureParameters(this.BmsInstance);//MOSFET高温保护
            taskManager.Transfer_Enqueue(batteryOverTemperatureReleaseParameters);

            SendPack batteryOverTemperatureReleaseParameters1 = SetAmbientTemperatureParameters(this.BmsInstance);//环温保护
            taskManager.Transfer_Enqueue(batteryOverTemperatureReleaseParameters1);
        }

        /// <summary>
        /// 读取参数
        /// </summary>
        public override void GetParamSetting()
        {
            // Same pattern as SetParamSetting, but read requests need only the device address, not
            // the whole BmsInstance.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            // Fifteen read packets follow, matching the (0/15) total.
            this.BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";//读取中

            // The read order matches SetParamSetting except for the total over-charge and
            // over-discharge pair, where the over-discharge read is queued first.
            SendPack readTotalOverVoltageParameters = ReadSingleOverChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalOverVoltageParameters);

            SendPack readTotalUnderVoltageParameters = ReadSingleOverDisChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalUnderVoltageParameters);

            SendPack readSingleOverVoltageParameters = ReadTotalOverDisChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSingleOverVoltageParameters);

            SendPack readSingleUnderVoltageParameters = ReadTotalOverChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSingleUnderVoltageParameters);


            SendPack readSinglePressureDifferenceParameters = ReadChargeOverCurrentParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSinglePressureDifferenceParameters);

            SendPack readSinglePressureDifferenceReleaseParameters = ReadDisChargeOverCurrent1Parameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSinglePressureDifferenceReleaseParameters);

            SendPack readChargeOverCurrentParameters = ReadDisChargeOverCurrent2Parameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readChargeOverCurrentParameters);

            SendPack readChargeOverCurrentReleaseParameters = ReadFullParametersAndBatteryAlarm(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readChargeOverCurrentReleaseParameters);

            SendPack readDischargeOverCurrentParameters = ReadBatteryHighTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDischargeOverCurrentParameters);

            SendPack readDischargeOverCurrentReleaseParameters = ReadBatteryLowTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDischargeOverCurrentReleaseParameters);

            SendPack readDisChargeOverCurrent1Parameters = ReadShortCircuitDelayParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDisChargeOverCurrent1Parameters);

            // Equalization is read through GetEqualizationParameters, the counterpart of
            // SetEqualizationParameters in SetParamSetting.
            SendPack readDisChargeOverCurrent2Parameters = GetEqualizationParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDisChargeOverCurrent2Parameters);

            SendPack readDisChargeOverCurrentReleaseParameters = ReadSingleHibernateParameter(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDisChargeOverCurrentReleaseParameters);


            SendPack readTotalDisChargeOverCurrentParameters = ReadMOSFETHighTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalDisChargeOverCurrentParameters);

            SendPack readTotalDisChargeOverCurrentReleaseParameters = ReadAmbientTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalDisChargeOverCurrentReleaseParameters);
        }

        /// <summary>
        /// 获取协议版本及序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Command 0 with an empty payload; GenCommand frames it with the address, and Cmd is
            // kept on the SendPack alongside the framed bytes.
            SendPack packs = new SendPack();
            byte cmd = 0;
            byte[] bytes = GenCommand(new byte[] { }, adr, cmd);
            packs.Command = bytes;
            packs.Cmd = cmd;
            return packs;
        }
        /// <summary>
        /// 获取协议参数名称
        /// </summary>
        /// <param name="language"></param>
        /// <param name="adr"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            // Produces the same command-0, empty-payload packet as GetProtocolSerials, and the
            // packet bytes depend only on adr.
            SendPack packs = new SendPack();
            byte cmd = 0;
            byte[] bytes = GenCommand(new byte[] { }, adr, cmd);
            packs.Command = bytes;
            packs.Cmd = cmd;
            return packs;
        }
        #region 私有
        /// <summary>
        /// Returns null instead of a packet, so any caller of this override has to handle a null
        /// SendPack.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
        #endregion

        #region 解析函数
        /// <summary>
        /// 得到bms模拟量数据
        /// </summary>
        public PACKAnalog PACKAnalog(byte[] bytes, bool _isFF, byte adr, int infoLen, bool isDM, bool isTN, bool isBS)
        {
            // bytes[0] is never read, bytes[1] holds the pack count when _isFF is set, and
            // per-pack data starts at bytes[2]; the result is null if the count exceeds 32, if
            // infoLen is 4 or less, or if any read fails.
            PACKAnalog result = new PACKAnalog();
            result.pkCount = 1;
            if (_isFF)
            {
                // A count byte of 0 is raised to 1, while a count above 32 rejects the whole
                // reply.
                result.pkCount = bytes[1];
                if (result.pkCount < 1) result.pkCount = 1;
                if (result.pkCount > 32) return null;
            }
            else
            {
                // Without _isFF there is exactly one pack, and _n below is always 0.
                result.pkCount = 1;
                var pkIndex = bytes[1];
            }

            result.packs = new PACKAnalogData[result.pkCount];

            // byte2 drops the first two bytes so that currIndex counts from the first pack's
            // cell-count byte; a bytes array shorter than 2 gives a negative length, and the array
            // creation throws outside the try block.
            var byte2 = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, byte2, 0, byte2.Length);


            var onepackBytes = byte2.Length / result.pkCount;
            int currIndex = 0;
            // currIndex is carried across iterations, so each pack's fields begin right after the
            // previous pack's last field; packs must be laid out back to back with no per-pack
            // length.
            for (int n = 0; n < result.pkCount; n++)
            {
                var _n = _isFF ? n : 0;
                if (infoLen > 4)
                {
                    try
                    {
                        int cellCount = byte2[currIndex++];
                        result.packs[_n] = new PACKAnalogData
                        {
                            BatteryNum = cellCount
                        };
                        result.packs[_n].SingleBatteryVoltages = new double[cellCount];
                        for (int i = 0; i < cellCount; i++)
                        {
                            // Two-byte fields are big-endian: bytes 0x0C 0xE4 give 3300. Cell
                            // voltages are stored raw, with no scaling.
                            ushort v = (ushort)((byte2[currIndex++] << 8) + byte2[currIndex++]);
                            result.packs[_n].SingleBatteryVoltages[i] = v;
                        }
                        int temperatureNum = byte2[currIndex++];
                        result.packs[_n].TemperatureNum = temperatureNum;
                        result.packs[_n].Temperatures = new ushort[temperatureNum];
                        for (int i = 0; i < temperatureNum; i++)
                        {
                            ushort v = (ushort)((byte2[currIndex++] << 8) + byte2[currIndex++]);
                            result.packs[_n].Temperatures[i] = v;
                        }


                        // Current is the only field read as signed, so 0xFF 0x9C becomes -100; the
                        // other two-byte fields are unsigned.
                        Int16 PackCurrent = (Int16)((byte2[currIndex++] << 8) + byte2[currIndex++]);//Int16进入PackCurrent获取电流
                        result.packs[_n].PackCurrent = PackCurrent;

                        ushort PackAllVoltage = (ushort)((byte2[currIndex++] << 8) + byte2[currIndex++]);
                        result.packs[_n].PackAllVoltage = PackAllVoltage;


                        // Capacity fields are multiplied by 10 after decoding, so a raw 0x03E8
                        // (1000) is stored as 10000.
                        int PackRemainingCapacity = (ushort)((byte2[currIndex++] << 8) + byte2[currIndex++]);
                        PackRemainingCapacity = PackRemainingCapacity * 10;
                        result.packs[_n].PackRemainingCapacity = PackRemainingCapacity;
                        ++currIndex;//老协议无FBOvtpFlag状态码

                        int PackFullyCapacity = (ushort)((byte2[currIndex++] << 8) + byte2[currIndex++]);
                        PackFullyCapacity = PackFullyCapacity * 10;
                        result.packs[_n].PackFullyCapacity = PackFullyCapacity;
                        ushort Cycles = (ushort)((byte2[currIndex++] << 8) + byte2[currIndex++]);
                        result.packs[_n].Cycles = Cycles;

                        double PackDesignCapacity = (ushort)((byte2[currIndex++] << 8) + byte2[currIndex++]);
                        PackDesignCapacity = PackDesignCapacity * 10;
                        result.packs[_n].PackDesignCapacity = PackDesignCapacity;

                        // Remaining 8000 over full 10000 gives 80. Both are cast to double, so a
                        // full capacity of 0 with a nonzero remaining capacity gives infinity,
                        // which the cap below turns into 100.
                        double rsoc = (double)PackRemainingCapacity / (double)PackFullyCapacity * 100;
                        if (rsoc > 100)
                        {
                            rsoc = 100;
                        }
                        ushort soc = (ushort)Math.Round(rsoc, 0);
                        result.packs[_n].SOC = soc;
                        // SOH stays 0 when the design capacity is 0. Otherwise full 9500 over
                        // design 10000 gives 95, but any pack under 10 cycles reports 100 whatever
                        // the ratio, and the result is then held within 0 to 100.
                        double rsoh = 0;
                        if (PackDesignCapacity != 0)
                        {
                            rsoh = PackFullyCapacity / PackDesignCapacity * 100;
                            if (Cycles < 10)
                            {
                                rsoh = 100;
                            }
                            if (rsoh < 0) rsoh = 0;
                            if (rsoh > 100) rsoh = 100;
                        }
                        ushort soh = (ushort)Math.Round(rsoh, 0);
                        result.packs[_n].SOH = soh;
                        // The four trailing fields are optional. Each is read only when its full
                        // width still remains in byte2, so shorter replies leave those properties
                        // unset here.
                        if (byte2.Count() >= currIndex + 4)
                        {
                            // Both totals are four-byte big-endian values scaled by 10; the two
                            // estimated times after them are two bytes with no scaling.
                            double PackTotalChargeCapacity = ((byte2[currIndex++] << 24) + (byte2[currIndex++] << 16) + (byte2[currIndex++] << 8) + byte2[currIndex++]);
                            PackTotalChargeCapacity = PackTotalChargeCapacity * 10;
                            result.packs[_n].TotalCHGCapacity = PackTotalChargeCapacity;
                        }
                        if (byte2.Count() >= currIndex + 4)
                        {
                            double PackCumulativeDischargeCapacity = (byte2[currIndex++] << 24) + (byte2[currIndex++] << 16) + (byte2[currIndex++] << 8) + byte2[currIndex++];
                            PackCumulativeDischargeCapacity = PackCumulativeDischargeCapacity * 10;
                            result.packs[_n].TotalDSGCapacity = PackCumulativeDischargeCapacity;
                        }
                        if (byte2.Count() >= currIndex + 2)
                        {
                            double PackEstimatedChargeTime = (byte2[currIndex++] << 8) + byte2[currIndex++];
                            result.packs[_n].EstimatedCHGTime = PackEstimatedChargeTime;
                        }
                        if (byte2.Count() >= currIndex + 2)
                        {
                            double PackEstimatedDischargeTime = (byte2[currIndex++] << 8) + byte2[currIndex++];
                            result.packs[_n].EstimatedDSGTime = PackEstimatedDischargeTime;
                        }


                        // Returns once the last pack is parsed, so every pack slot is filled.
                        if (n == result.pkCount - 1) return result;
                    }
                    catch (Exception)
                    {
                        // An index past the end of byte2, for example from a cell or temperature
                        // count larger than the data, ends here, and the whole parse returns null
                        // rather than a partial result.
                        return null;
                    }
                }
            }
            // Reached only when no pack was parsed, which happens when infoLen is 4 or less,
            // because otherwise the last iteration either returns the result or throws.
            return null;
        }
        #endregion
    }
}
