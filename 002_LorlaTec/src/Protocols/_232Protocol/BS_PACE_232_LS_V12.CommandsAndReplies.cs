/*
 * Builds outgoing command packets for a battery management system reached over a serial link, and
 * decodes its analog-data reply. SetParamSetting and GetParamSetting each build fifteen parameter
 * packets for the current BmsInstance and place them on the shared TaskManager queue, which means
 * queue order is the order of the calls. GetProtocolSerials and GetProtocolNames both frame an
 * empty payload with command byte 0x00 through GenCommand. PACKAnalog walks a reply with one
 * running index across all packs, filling a PACKAnalogData per pack and deriving SOC and SOH from
 * the decoded capacities.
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
    public partial class BS_PACE_232_LS_V12 : RS232Protocal
    {
        #region 串口参数及激活电池
        public override void SetParamSetting()
        {
            // The TaskManager comes from the container, and packets are only enqueued here, so
            // nothing is sent by this method itself.
            TaskManager task = BootStrapper.Resolve<TaskManager>();
            // The 15 in the status text matches the number of packets enqueued below, so adding or
            // removing a packet should keep the two in step.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack singleOver_Charge = SetSingleOverChargeParameters(BmsInstance);
            // Each packet is built from the whole BmsInstance and enqueued right away, so the
            // device receives the writes in this order.
            task.Transfer_Enqueue(singleOver_Charge);
            SendPack singleOver_DisCharge = SetSingleOverDisChargeParameters(BmsInstance);
            task.Transfer_Enqueue(singleOver_DisCharge);
            SendPack totalOver_Charge = SetTotalOverChargeParameters(BmsInstance);
            task.Transfer_Enqueue(totalOver_Charge);
            SendPack totalOver_DisCharge = SetTotalOverDisChargeParameters(BmsInstance);
            task.Transfer_Enqueue(totalOver_DisCharge);
            SendPack chargeOverCurrent = SetChargeOverCurrentParameters(BmsInstance);
            task.Transfer_Enqueue(chargeOverCurrent);
            SendPack disChargeOverCurrent1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            task.Transfer_Enqueue(disChargeOverCurrent1);
            SendPack disChargeOverCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            task.Transfer_Enqueue(disChargeOverCurrent2);
            SendPack fullAndAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            task.Transfer_Enqueue(fullAndAlarm);
            
            // The temperature, short-circuit, equalization, hibernate, MOSFET and ambient writes
            // follow the voltage and current groups to make up the fifteen.
            SendPack hightemp = SetBatteryHighTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(hightemp);
            SendPack lowtemp = SetBatteryLowTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(lowtemp);
            SendPack shortCircuit = SetShortCircuitDelayParameters(BmsInstance);
            task.Transfer_Enqueue(shortCircuit);
            SendPack equalization = SetEqualizationParameters(BmsInstance);
            task.Transfer_Enqueue(equalization);
            SendPack hibernate = SetSingleHibernateParameter(BmsInstance);
            task.Transfer_Enqueue(hibernate);
            SendPack hightMosFeta = SetMOSFETHighTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(hightMosFeta);
            SendPack anbientTemp = SetAmbientTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(anbientTemp);
        }
        #endregion
        #region
        public override void GetParamSetting()
        {
            TaskManager task = BootStrapper.Resolve<TaskManager>();
            // Reads need only the device address Adr, not the instance settings; again fifteen
            // packets follow.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            SendPack singleOverCharge = ReadSingleOverChargeParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(singleOverCharge);

            SendPack singleOverDisCharge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(singleOverDisCharge);

            // Total over-discharge is read before total over-charge here, the reverse of the write
            // order in SetParamSetting.
            SendPack totalOverDisCharge = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(totalOverDisCharge);

            SendPack totalOverCharge = ReadTotalOverChargeParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(totalOverCharge);

            SendPack chargeOverCurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(chargeOverCurrent);

            SendPack disChargeOverCurrent1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            task.Transfer_Enqueue(disChargeOverCurrent1);

            SendPack disChargeOverCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            task.Transfer_Enqueue(disChargeOverCurrent2);

            SendPack fLOAB = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            task.Transfer_Enqueue(fLOAB);

            SendPack batteryHighTemperature = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(batteryHighTemperature);

            SendPack batteryLowTemperature = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(batteryLowTemperature);

            SendPack shortCircuit = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(shortCircuit);

            SendPack equalization = GetEqualizationParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(equalization);

            SendPack singleHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            task.Transfer_Enqueue(singleHibernate);

            SendPack mOSFETHighTemperature = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(mOSFETHighTemperature);
            SendPack ambientTemperature = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(ambientTemperature);
        }
        #endregion

        #region  获取串口号
        public override SendPack GetProtocolSerials(byte adr)
        {
            ////串口号发送的命令，
            SendPack sp = new SendPack();
            // Command 0x00 with an empty payload; GenCommand adds the address and framing around
            // it.
            byte cmd = 0x00;
            byte[] bytes = new byte[] { };
            byte[] Command = GenCommand(bytes, adr, cmd);
            sp.Command = Command;
            sp.Cmd = cmd;
            return sp;
        }

        /// <summary>
        /// 获取BMS串口内的变量名称
        /// </summary>
        /// <param name="language">当前PC端使用的语言</param>
        /// <param name="protocolType">协议类型</param>
        /// <param name="adr">要获取BMS地址</param>
        /// <param name="start">开始读取变量名的下标</param>
        /// <param name="end">结束读取变量名的下标</param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            // language, protocolType, start and end are not used, so this builds the same packet
            // as GetProtocolSerials.
            SendPack sp = new SendPack();
            byte cmd = 0x00;
            byte[] bytes = new byte[] { };
            byte[] Command = GenCommand(bytes, adr, cmd);
            sp.Command = Command;
            sp.Cmd = cmd;
            return sp;
        }
        #endregion

        #region 软硬件信息


        /// <summary>
        /// 获取pace专用软件版本信息
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Returns null, so callers get no packet for this request.
            return null;
        }
        #endregion

        #region 解包--第三版协议
        /// <summary>
        /// Data starts at bytes[2], and bytes[1] holds the pack count when _isFF is true. Parsing
        /// happens only when infoLen exceeds 4. Returns null if the count exceeds 32 or the data
        /// runs out.
        /// </summary>
        public PACKAnalog PACKAnalog(byte[] bytes, bool _isFF, bool isLS12, byte adr, int infoLen)
        {
            PACKAnalog ret = new PACKAnalog();
            ret.pkCount = 1;
            if (_isFF)
            {//R06,R07,R08,R09,P06_H,P07/P08,P09,P10
                // A count of 0 is raised to 1. A count above 32 rejects the whole reply.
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
            {//Rxx,Sxx,P14,P12,P11-
                ret.pkCount = 1;
            }

            ret.packs = new PACKAnalogData[ret.pkCount];

            // A reply shorter than two bytes throws here, outside the try below.
            byte[] tbytes = new byte[bytes.Length - 2];//表示数据的bytes
            Array.Copy(bytes, 2, tbytes, 0, tbytes.Length);

            // One index runs through all packs, so each pack's fields begin right after the
            // previous pack's last byte.
            int i = 0;

            for (int p = 0; p < ret.pkCount; ++p)
            {
                // Without _isFF, pkCount is 1, so the index is 0 either way.
                var pindex = _isFF ? p : 0;

                // With infoLen of 4 or less, the loop fills nothing and ret is returned with null
                // entries in packs.
                if (infoLen > 0x04)
                {
                    try
                    {
                        // Layout per pack: a cell-count byte, then two bytes per cell; then an
                        // NTC-count byte, then two bytes per sensor.
                        var cellCount = tbytes[i++];
                        ret.packs[pindex] = new PACKAnalogData();
                        ret.packs[pindex].BatteryNum = cellCount;
                        ret.packs[pindex].SingleBatteryVoltages = new double[cellCount];
                        for (int j = 0; j < cellCount; ++j)
                        {
                            // The left operand is evaluated first, so the high byte comes first;
                            // 0x0C 0xE4 gives 3300.
                            var cellVoltage = (tbytes[i++] << 8) + tbytes[i++];
                            ret.packs[pindex].SingleBatteryVoltages[j] = (ushort)cellVoltage;
                        }
                        var ntcCount = tbytes[i++];
                        ret.packs[pindex].TemperatureNum = ntcCount;
                        ret.packs[pindex].Temperatures = new ushort[ntcCount];
                        for (int j = 0; j < ntcCount; ++j)
                        {
                            var ntcValue = (tbytes[i++] << 8) + tbytes[i++];
                            ret.packs[pindex].Temperatures[j] = (ushort)ntcValue;
                        }

                        var current = (tbytes[i++] << 8) + tbytes[i++];
                        // The cast to short makes the current signed; 0xFF 0x9C gives -100.
                        ret.packs[pindex].PackCurrent = (short)current;

                        var packVoltage = (tbytes[i++] << 8) + tbytes[i++];
                        ret.packs[pindex].PackAllVoltage = (ushort)packVoltage;

                        var remainCapacity = (tbytes[i++] << 8) + tbytes[i++];
                        // Capacities are scaled by 10 on the way in; raw 1000 becomes 10000.
                        remainCapacity *= 10;
                        ret.packs[pindex].PackRemainingCapacity = remainCapacity;

                        //日常不上传FPFC，上传FPFC查询FPFC
                        i++;

                        // The increment just above skips one byte between remaining and full
                        // capacity, so full capacity starts one byte later.
                        var fullCapacity = (tbytes[i++] << 8) + tbytes[i++];
                        fullCapacity *= 10;
                        ret.packs[pindex].PackFullyCapacity = fullCapacity;

                        var cycle = (tbytes[i++] << 8) + tbytes[i++];
                        ret.packs[pindex].Cycles = (ushort)cycle;

                        double designCapacity = (tbytes[i++] << 8) + tbytes[i++];
                        designCapacity *= 10;
                        ret.packs[pindex].PackDesignCapacity = designCapacity;
                        // SOC is remaining over full as a percentage, capped at 100; 5000 of 10000
                        // gives 50. If full capacity is 0 and remaining is positive, the result is
                        // infinity and is capped to 100.
                        double bh = (double)remainCapacity / (double)fullCapacity * 100;
                        if (bh > 100.0) bh = 100.0;
                        ushort soc = (ushort)Math.Round(bh, 0);
                        ret.packs[pindex].SOC = soc;
                        double soh = 0;
                        if (designCapacity != 0)
                        {
                            // SOH is full over design capacity as a percentage, clamped to 0..100;
                            // 9500 of 10000 gives 95. A design capacity of 0 leaves SOH at 0.
                            soh = (double)fullCapacity / (double)designCapacity * 100;
                            if (soh < 0) soh = 0;
                            if (soh > 100) soh = 100;
                        }
                        ushort tsoh = (ushort)Math.Round(soh, 0);
                        ret.packs[pindex].SOH = tsoh;

                        // The trailing voltage and current are read only if at least two bytes
                        // remain, so shorter replies leave them at their defaults. Joining with |
                        // gives the same value as + here.
                        if (tbytes.Count() >= i + 2)
                        {
                            var independentVoltage = tbytes[i++] << 8 | tbytes[i++];
                            ret.packs[pindex].IndependentVoltage = (ushort)independentVoltage;
                        }

                        if (tbytes.Count() >= i + 2)
                        {
                            var independentCurrent = tbytes[i++] << 8 | tbytes[i++];
                            // The cast to short makes the independent current signed, like
                            // PackCurrent.
                            ret.packs[pindex].IndependentCurrent = (short)independentCurrent;
                        }
                    }
                    catch (Exception)
                    {
                        // Running past the end of tbytes throws and lands here, so the whole
                        // result, including packs already decoded, is discarded as null.
                        return null;
                    }
                }
            }

            // With _isFF, ret holds pkCount packs in wire order. Otherwise it holds a single pack.
            return ret;
        }
        #endregion
    }
}
