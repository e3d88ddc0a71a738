/*
 * Builds the RS485 request packs for this BMS protocol and decodes pack analog replies. The two
 * bulk methods resolve the TaskManager, set BmsInstance.ReadStatu, then build one SendPack per
 * parameter group and pass each to Transfer_Enqueue in a fixed order. Each single builder joins a
 * command byte and a payload through GenCommand. SetMileage packs UI values from FormCfg1,
 * FormCfg2 and BmsCfgs into big-endian 16-bit fields. PACKAnalog walks a reply with one running
 * index, filling a PACKAnalogData per pack, and returns null when the pack count exceeds 32 or a
 * required field lies past the end of the data.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface.PACKData;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_FD_V10 : RS485Protocal
    {
        // 写参数Start 1
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from BootStrapper on every call, and all write packs go
            // to that one instance.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The status text is set before any pack is built, so it shows even if a builder below
            // throws.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Packs are built and enqueued one at a time in this order. If a builder throws, for
            // example double.Parse rejecting a field in SetMileage, the packs enqueued before it
            // stay queued and the rest are never built.
            SendPack SingleOverCharge = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SingleOverCharge);
            SendPack SingleOverDisCharge = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SingleOverDisCharge);
            SendPack TotalOverCharge = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(TotalOverCharge);
            SendPack TotalOverDisCharge = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(TotalOverDisCharge);
            SendPack ChargeOverCurrent = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ChargeOverCurrent);
            SendPack DisChargeOverCurrent1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent1);
            SendPack DisChargeOverCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent2);
            SendPack FullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(FullParametersAndBatteryAlarm);
            SendPack BatteryHighTemperatureParameters = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(BatteryHighTemperatureParameters);
            SendPack BatteryLowTemperatureParameters = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(BatteryLowTemperatureParameters);
            SendPack ShortCircuitDelayParameters = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ShortCircuitDelayParameters);
            SendPack EqualizationParameters = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(EqualizationParameters);
            SendPack SingleHibernateParameter = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(SingleHibernateParameter);
            SendPack MOSFETHigHTemperatureParameters = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(MOSFETHigHTemperatureParameters);
            SendPack AmbientTemperatureParameters = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(AmbientTemperatureParameters);
            // The last write is command 0xE8, built by SetMileage from temperature, recovery and
            // config fields, not from a single mileage value.
            SendPack Mileagel = SetMileage(BmsInstance);
            taskManager.Transfer_Enqueue(Mileagel);
        }
        // 写参数End

        // 查询参数Start ok 2
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            // Each read builder needs only the BMS address, while each write builder takes the
            // whole BMS instance.
            SendPack SingleOverCharge = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleOverCharge);
            SendPack SingleOverDisCharge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleOverDisCharge);
            // The variable names do not match the calls here: the third request reads total
            // over-discharge and the fourth reads total over-charge, the reverse of the write
            // order in SetParamSetting.
            SendPack SingleOverCharge2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleOverCharge2);
            SendPack SingleOverDisCharge2 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleOverDisCharge2);
            SendPack ChargeOverCurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ChargeOverCurrent);
            SendPack DisChargeOverCurrent1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent1);
            SendPack DisChargeOverCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent2);
            SendPack FullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(FullParametersAndBatteryAlarm);
            SendPack BatteryHighTemperatureParameters = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(BatteryHighTemperatureParameters);
            SendPack BatteryLowTemperatureParameters = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(BatteryLowTemperatureParameters);
            SendPack ShortCircuitDelayParameters = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ShortCircuitDelayParameters);
            SendPack EqualizationParameters = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(EqualizationParameters);
            SendPack SingleHibernateParameter = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleHibernateParameter);
            SendPack MOSFETHigHTemperatureParameters = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(MOSFETHigHTemperatureParameters);
            SendPack AmbientTemperatureParameters = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(AmbientTemperatureParameters);
            // This read is command 0xE9 from GetSpecialPara, paired with the 0xE8 write that
            // SetMileage builds.
            SendPack Mileage = GetSpecialPara(BmsInstance.Adr);  // 准备了针对有些BMS的特殊参数
            taskManager.Transfer_Enqueue(Mileage);
        }
        // 查询参数End     

        // 查询序列号Start ok
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Command 0x00 with an empty payload; GenCommand builds the frame from the payload,
            // the address and the command byte.
            var ret = new SendPack();
            byte cmd = 0x00;
            var bytes = GenCommand(new byte[0], adr, cmd);
            ret.Command = bytes;
            ret.Cmd = cmd;
            return ret;
        }
        // 查询序列号End

        public override SendPack GetProtocolNames(LanguageTypeEnum language,
            ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            // The language, protocol type and start/end range are ignored, so this request is byte
            // for byte the same as GetProtocolSerials for the same address.
            var ret = new SendPack();
            byte cmd = 0x00;
            var bytes = GenCommand(new byte[0], adr, cmd);
            ret.Command = bytes;
            ret.Cmd = cmd;
            return ret;
        }

        // 查询特殊参数
        public override SendPack GetSpecialPara(byte adr)
        {
            var ret = new SendPack();
            // A read-only query: command 0xE9 with no payload, sent to the given address.
            byte cmd = 0xE9;
            var bytes = GenCommand(new byte[0], adr, cmd);
            ret.Command = bytes;
            ret.Cmd = cmd;
            return ret;
        }

        /// <summary>
        /// 设置里程
        /// </summary>
        public override SendPack SetMileage(BMS Instance)
        {
            var ret = new SendPack();
            byte cmd = 0xE8;
            // Seventeen 16-bit values, high byte first, give 34 bytes. Each value is parsed from
            // text with double.Parse and truncated toward zero by the int cast, and the byte casts
            // keep only the low 16 bits.
            var set = new byte[34];
            // FormCfg1 recovery values are scaled by 1000 and sent in the index order 0, 2, 1, 3.
            // For example "3.4" gives 3400 = 0x0D48, so set[0] = 0x0D and set[1] = 0x48.
            set[0] = (byte)(((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000)) >> 8);
            set[1] = (byte)((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000));
            set[2] = (byte)(((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000)) >> 8);
            set[3] = (byte)((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000));
            set[4] = (byte)(((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000)) >> 8);
            set[5] = (byte)((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000));
            set[6] = (byte)(((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000)) >> 8);
            set[7] = (byte)((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000));
            // These two config values are sent as whole numbers with no scaling.
            set[8] = (byte)(((int)(double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue))) >> 8);
            set[9] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue));
            set[10] = (byte)(((int)(double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue))) >> 8);
            set[11] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue));
            // Seven FormCfg2 recovery temperatures, in the index order 4, 0, 2, 1, 3, 5, 6, are
            // offset by 273 and scaled by 10. For example 45 gives (45 + 273) * 10 = 3180 =
            // 0x0C6C.
            set[12] = (byte)((((int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10)) >> 8));
            set[13] = (byte)((int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10));
            set[14] = (byte)((((int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10)) >> 8));
            set[15] = (byte)((int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10));
            set[16] = (byte)((((int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10)) >> 8));
            set[17] = (byte)(int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10);
            set[18] = (byte)((((int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10)) >> 8));
            set[19] = (byte)((int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10));
            set[20] = (byte)((((int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10)) >> 8));
            set[21] = (byte)((int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10));
            set[22] = (byte)((((int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10)) >> 8));
            set[23] = (byte)((int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10));
            set[24] = (byte)((((int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10)) >> 8));
            set[25] = (byte)((int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10));
            // The first four entries of BmsCfgs[4] close the payload as whole numbers with no
            // scaling.
            set[26] = (byte)((((int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue))) >> 8);
            set[27] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue));
            set[28] = (byte)((((int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue))) >> 8);
            set[29] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue));
            set[30] = (byte)((((int)double.Parse(Instance.BmsCfgs[4].Configs[2].NewValue))) >> 8);
            set[31] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[2].NewValue));
            set[32] = (byte)((((int)double.Parse(Instance.BmsCfgs[4].Configs[3].NewValue))) >> 8);
            set[33] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[3].NewValue));
            var bytes = GenCommand(set, Instance.Adr, cmd);
            ret.Command = bytes;
            ret.Cmd = cmd;
            return ret;
        }

        /// <summary>
        /// 读取软件版本号
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        /// <summary>
        /// 支持多包实时信息或者电芯信息
        /// </summary>
        /// <param name="isBS"></param>
        /// <param name="bytes"></param>
        /// <param name="_isFF">是否多包</param>
        /// <param name="adr"></param>
        /// <returns></returns>
        public PACKAnalog PACKAnalog(bool isBS, byte[] bytes, bool _isFF, byte adr, int infoLen)
        {
            PACKAnalog ret = new PACKAnalog();
            // The pack count defaults to 1 and changes only when the multi-pack flag is set.
            ret.pkCount = 1;
            if (_isFF)
            {
                // In multi-pack mode the second byte carries the pack count. A value of 0 is
                // raised to 1, and any value above 32 rejects the whole reply. These reads and the
                // copy below sit outside the try, so bytes must hold at least two bytes.
                ret.pkCount = bytes[1];
                if (ret.pkCount < 1)
                {
                    ret.pkCount = 1;
                }
                if (ret.pkCount > 32)
                {
                    return null;
                }
            }
            else
            {
                ret.pkCount = 1;
                var frameNo = bytes[1];
            }
            ret.packs = new PACKAnalogData[ret.pkCount];
            // The first two bytes are dropped, so the offsets below count from the start of the
            // first pack's data.
            var bytesNew = new byte[bytes.Length - 2];
            Array.Copy(bytes, 2, bytesNew, 0, bytesNew.Length);
            // One running index is shared by all packs. Each pack's fields follow the previous
            // pack's fields directly, and every field is read by position.
            int idx = 0;
            for (var pck = 0; pck < ret.pkCount; pck++)
            {
                // Without the multi-pack flag the count is 1, so only slot 0 is ever filled.
                int pckIdx = _isFF ? pck : 0;
                // When infoLen is 4 or less nothing is parsed, and the result holds pkCount null
                // slots.
                if (infoLen > 4)//容错 
                {
                    try
                    {
                        //单体一##否
                        int nBatCnt = bytesNew[idx++];
                        // The cell count byte sets how many 2-byte voltages follow. For example a
                        // count of 16 consumes 1 + 32 bytes.
                        ret.packs[pckIdx] = new PACKAnalogData();
                        ret.packs[pckIdx].BatteryNum = nBatCnt;
                        ret.packs[pckIdx].SingleBatteryVoltages = new double[nBatCnt];
                        for (int i = 0; i < nBatCnt; i++)
                        {
                            // Each cell voltage is read as an unsigned big-endian 16-bit value and
                            // stored without scaling.
                            ushort value = (ushort)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                            ret.packs[pckIdx].SingleBatteryVoltages[i] = value;
                        }

                        //电池温度##否
                        int nTempCnt = bytesNew[idx++];
                        // The temperature count and values follow the same layout as the cells:
                        // one count byte, then 2 bytes per value, stored raw.
                        ret.packs[pckIdx].TemperatureNum = nTempCnt;
                        ret.packs[pckIdx].Temperatures = new ushort[nTempCnt];
                        for (int i = 0; i < nTempCnt; i++)
                        {
                            ushort value = (ushort)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                            ret.packs[pckIdx].Temperatures[i] = value;
                        }

                        //电池组总电流##否
                        short sPackCurrent = (short)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                        // The current is cast to a signed short, so 0xFF 0x38 (65336) becomes
                        // -200.
                        ret.packs[pckIdx].PackCurrent = sPackCurrent;

                        //电池组总电压=单体总电压 --mV##否
                        ushort uPackAllVoltage = (ushort)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                        ret.packs[pckIdx].PackAllVoltage = uPackAllVoltage;

                        //电池包剩余容量##否
                        int uPackRemainingCapacity = (ushort)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                        // The remaining capacity field is multiplied by 10. A raw value of 1000 is
                        // stored as 10000.
                        uPackRemainingCapacity = uPackRemainingCapacity * 10;
                        ret.packs[pckIdx].PackRemainingCapacity = uPackRemainingCapacity;

                        // The skipped byte sits between remaining capacity and full capacity and
                        // is not stored.
                        idx++;//1 自定义1协议 1 #

                        //电池组总容量##否
                        int uPackFullyCapacity = (ushort)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                        // The full capacity field is also multiplied by 10, like remaining
                        // capacity.
                        uPackFullyCapacity = uPackFullyCapacity * 10;
                        ret.packs[pckIdx].PackFullyCapacity = uPackFullyCapacity;

                        //电池组循环次数##否  
                        ushort ushortCycles = (ushort)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                        ret.packs[pckIdx].Cycles = ushortCycles;

                        //电池包设计容量  --10mAH##否  
                        double uPackDesignCapacity = (ushort)((bytesNew[idx++] << 8) + bytesNew[idx++]);
                        // The design capacity is stored as a double after being multiplied by 10.
                        uPackDesignCapacity = uPackDesignCapacity * 10;
                        ret.packs[pckIdx].PackDesignCapacity = uPackDesignCapacity;

                        // The SOC is read only if at least one byte remains at idx. A missing byte
                        // leaves SOC at its default instead of failing.
                        if (bytesNew.Count() >= idx + 1)
                        {
                            byte bSOC = bytesNew[idx++];
                            // An SOC byte above 100, such as 0xC8 (200), is capped at 100.
                            if (bSOC > 100)
                            {
                                bSOC = 100;
                            }
                            ushort vlvSOC = bSOC;
                            ret.packs[pckIdx].SOC = vlvSOC;
                        }
                        // The SOH is optional in the same way and is stored as the raw byte value.
                        if (bytesNew.Count() >= idx + 1)
                        {
                            double dSoH = 0;
                            dSoH = bytesNew[idx++];
                            ret.packs[pckIdx].SOH = dSoH;
                        }
                    }
                    catch (Exception)
                    {
                        // Any read past the end of the data inside a pack makes the method return
                        // null, which drops any packs already decoded.
                        return null;
                    }
                }
            }
            // Reaching this point means every requested pack was parsed, or skipped when infoLen
            // was 4 or less.
            return ret;
        }
    }
}
