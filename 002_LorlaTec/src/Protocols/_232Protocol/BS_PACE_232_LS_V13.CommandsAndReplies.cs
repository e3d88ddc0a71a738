/*
 * Builds the command packets that write and read fifteen battery parameter groups over the RS-232
 * protocol, and parses an analog data reply into a PACKAnalog. SetParamSetting and GetParamSetting
 * each resolve the shared TaskManager, set a progress string on BmsInstance, and enqueue one
 * packet per parameter group in a fixed order. Write packets are built from the values held on
 * BmsInstance, while read packets need only its address. GetProtocolSerials and GetProtocolNames
 * both build the same empty-payload command 0x00, and PACKAnalog decodes a big-endian reply body
 * for a single pack.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 232协议 - BS_PACE_232_LS V13
    /// </summary>
    public partial class BS_PACE_232_LS_V13 : RS232Protocal
    {
        /// <summary>
        /// 参数设置
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" suffix matches the fifteen packets enqueued below, so adding or
            // removing a parameter group means changing this text as well.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each Set* call builds its packet from the values currently on BmsInstance, so those
            // values must be filled in before this method runs.
            var p1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p1);

            var p2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p2);
            var p3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p3);
            var p4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p4);

            var p5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p5);
            var p6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(p6);
            var p7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(p7);

            var p8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(p8);
            var p9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p9);
            var p10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p10);

            var p11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p11);
            var p12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p12);
            var p13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(p13);

            var p14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p14);
            var p15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(p15);
        }

        /// <summary>
        /// 获取参数设置
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            // Read packets carry only the BMS address, because the values come back in the
            // replies.
            var p1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p1);
            var p2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p2);
            // The read order puts total over-discharge before total over-charge, which is the
            // reverse of the write order in SetParamSetting.
            var p3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p3);
            var p4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p4);
            var p5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p5);
            var p6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p6);
            var p7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p7);
            var p8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p8);
            var p9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p9);
            var p10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p10);
            var p11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p11);
            var p12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p12);
            var p13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p13);
            var p14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p14);
            var p15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(p15);
        }

        #region 其他功能界面

        /// <summary>
        /// 获取信号波动值
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack cmd = new SendPack();
            byte FlucVal_COMMAND = 0X00;
            // The payload is empty, so the framed packet holds only the address and command byte
            // 0x00 wrapped by GenCommand.
            byte[] bystr = GenCommand(new byte[0], adr, FlucVal_COMMAND);
            cmd.Command = bystr;
            // Cmd keeps the raw command byte alongside the framed bytes in Command.
            cmd.Cmd = FlucVal_COMMAND;
            return cmd;
        }

        /// <summary>
        /// 获取协议名称
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack cmd = new SendPack();
            byte FlucVal_COMMAND = 0X00;
            // The language, protocolType, start and end arguments are not used, so this packet is
            // identical to the one from GetProtocolSerials.
            byte[] bystr = GenCommand(new byte[0], adr, FlucVal_COMMAND);
            cmd.Command = bystr;
            cmd.Cmd = FlucVal_COMMAND;
            return cmd;
        }

        #endregion

        /// <summary>
        /// 获取电池软件参数信息
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // No packet is built for this protocol, and callers receive null.
            return null;
        }

        /// <summary>
        /// Decodes a reply whose first two bytes are skipped and whose remaining bytes hold one
        /// pack's analog fields in big-endian order. It returns null when there are more than 32
        /// cells or when any read runs past the data.
        /// </summary>
        public PACKAnalog PACKAnalog(bool isBS, byte[] bytes, byte adr, int infoLen)
        {
            PACKAnalog paf = new PACKAnalog();
            try
            {
                // pkCount is fixed at 1, so the loop runs once, n is 0, and packDataLen equals the
                // whole body length.
                paf.pkCount = 1;
                paf.pkCount = 1;
                // A reply shorter than two bytes throws either here or at the body allocation
                // below, and the outer catch then returns null.
                int flag = bytes[1];
                paf.packs = new PACKData.PACKAnalogData[paf.pkCount];
                //数据体
                byte[] bytesBody = new byte[bytes.Length - 2];
                // The body starts after the two leading bytes, so index 0 of bytesBody is the cell
                // count.
                Array.Copy(bytes, 2, bytesBody, 0, bytesBody.Length);
                //单个BMS数据长度
                int packDataLen = bytesBody.Length / paf.pkCount;
                int pos = 0;
                for (int i = 0; i < paf.pkCount; i++)
                {
                    int n = (adr == 255 ? i : 0);//并机时为i否则为0
                    // When infoLen is 4 or less, no fields are parsed and packs[0] stays null, yet
                    // a non-null PACKAnalog is still returned.
                    if (infoLen > 4)
                    {
                        try
                        {
                            //单体电压
                            int s = bytesBody[pos++];
                            // A cell count above 32 rejects the whole reply.
                            if (s > 32)
                            {
                                return null;
                            }
                            paf.packs[n] = new PACKData.PACKAnalogData();
                            paf.packs[n].BatteryNum = s;
                            paf.packs[n].SingleBatteryVoltages = new double[s];
                            for (int j = 0; j < s; j++)
                            {
                                // Each value puts the high byte first, so 0x0C 0xE4 gives 3300.
                                // That raw value is stored without scaling.
                                ushort voltage = (ushort)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                                paf.packs[n].SingleBatteryVoltages[j] = voltage;
                            }

                            //温度值
                            int t = bytesBody[pos++];
                            paf.packs[n].TemperatureNum = t;
                            paf.packs[n].Temperatures = new ushort[t];
                            for (int j = 0; j < t; j++)
                            {
                                ushort temperature = (ushort)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                                paf.packs[n].Temperatures[j] = temperature;
                            }
                            //两字节x0.01 充电电流，负为电池充电，正为电池放电
                            short current = (short)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                            paf.packs[n].PackCurrent = current;
                            //两字节 x0.01总电压
                            ushort voltages = (ushort)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                            paf.packs[n].PackAllVoltage = voltages;
                            //剩余容量mAh 剩余容量2字节，精度 10mAh
                            int surplusCapacity = (ushort)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                            surplusCapacity *= 10;
                            paf.packs[n].PackRemainingCapacity = surplusCapacity;
                            // One byte between remaining capacity and full capacity is skipped
                            // without being read.
                            pos++;
                            //满电容量mAh
                            int fullCapacity = (ushort)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                            fullCapacity *= 10;
                            paf.packs[n].PackFullyCapacity = fullCapacity;
                            //循环次数 2字节
                            ushort loopCount = (ushort)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                            paf.packs[n].Cycles = loopCount;
                            //生产容量
                            double produceCapacity = (bytesBody[pos++] << 8) + bytesBody[pos++];
                            produceCapacity *= 10d;
                            paf.packs[n].PackDesignCapacity = produceCapacity;
                            byte se = bytesBody[pos++];
                            // SOC is capped at 100, so a raw 0x78 (120) is stored as 100.
                            if (se > 100)
                            {
                                se = 100;
                            }
                            ushort soc = se;//剩余电量1字节（0~100） 精度1%
                            paf.packs[n].SOC = soc;
                            //健康度
                            if (bytesBody.Count() >= pos + 1)
                            {
                                double value = 0;
                                // When design capacity is 0, SOH stays 0 and pos does not advance
                                // past the SOH byte.
                                if (produceCapacity != 0)
                                {
                                    value = bytesBody[pos++];
                                }
                                paf.packs[n].SOH = value;
                            }
                            //无线模块电池电压
                            if (bytesBody.Count() >= pos + 2)
                            {
                                ushort voltage = (ushort)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                                paf.packs[n].IndependentVoltage = voltage;
                            }
                            //无线模块电池电流
                            if (bytesBody.Count() >= pos + 2)
                            {
                                // The wireless module current is a signed two-byte value, like the
                                // pack current.
                                short independentCurrent = (short)((bytesBody[pos++] << 8) + bytesBody[pos++]);
                                paf.packs[n].IndependentCurrent = independentCurrent;
                            }
                        }
                        catch (Exception)
                        {
                            // An index past the end of the required fields throws here, so a
                            // truncated reply yields null rather than a partly filled pack.
                            return null;
                        }
                    }
                    // This moves pos to the start of pack n's slice. With n fixed at 0, the
                    // condition is false from the start.
                    while (pos < packDataLen * n)
                    {
                        pos++;
                    }
                }
            }
            catch { return null; }
            // Returned even when packs[0] was never filled because infoLen was 4 or less.
            return paf;
        }
    }
}
