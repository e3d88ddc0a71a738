/*
 * Builds the request packets for an RS485 battery-management protocol. Each method fills a
 * SendPack with a one-byte command code and a frame that GenCommand builds from a payload and a
 * device address. SetParamSetting and GetParamSetting each build fifteen write or read packets
 * through other methods of the class and enqueue them on the TaskManager resolved from
 * BootStrapper. Before queuing, they put a localized status with a "(0/15)" counter into
 * BmsInstance.ReadStatu. The remaining methods each return one packet, for heater settings,
 * protocol serials and names, mileage or summary data, and version information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.Enums;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V14 : RS485Protocal
    {
        /// <summary>
        /// Builds each write packet from the current BmsInstance values and enqueues it straight
        /// away, so the packets enter the queue in the order listed here. There are fifteen of
        /// them, which matches the "/15" in the status text.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskMgr = BootStrapper.Resolve<TaskManager>();
            // The status text is set before any packet is queued and shows zero of the fifteen
            // writes.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            SendPack OverChargePack = SetSingleOverChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(OverChargePack);

            SendPack OverDisChargePack = SetSingleOverDisChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(OverDisChargePack);

            SendPack TotalOverChargePack = SetTotalOverChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(TotalOverChargePack);

            SendPack TotalOverDisChargePack = SetTotalOverDisChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(TotalOverDisChargePack);

            SendPack ChargeOverCurrentPack = SetChargeOverCurrentParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(ChargeOverCurrentPack);

            SendPack DisChargeOverCurrent1Pack = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskMgr.Transfer_Enqueue(DisChargeOverCurrent1Pack);

            SendPack DisChargeOverCurrent2Pack = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskMgr.Transfer_Enqueue(DisChargeOverCurrent2Pack);

            SendPack BatteryAlarmPack = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskMgr.Transfer_Enqueue(BatteryAlarmPack);

            SendPack BatteryHighTemperaturePack = SetBatteryHighTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(BatteryHighTemperaturePack);

            SendPack BatteryLowTemperaturePack = SetBatteryLowTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(BatteryLowTemperaturePack);

            SendPack ShortCircuitPack = SetShortCircuitDelayParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(ShortCircuitPack);

            SendPack EqualizationPack = SetEqualizationParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(EqualizationPack);

            SendPack SingleHibernatePack = SetSingleHibernateParameter(BmsInstance);
            taskMgr.Transfer_Enqueue(SingleHibernatePack);

            SendPack MOSFETHighTemperaturePack = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(MOSFETHighTemperaturePack);

            SendPack AmbientTemperaturePack = SetAmbientTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(AmbientTemperaturePack);
        }
        /// <summary>
        /// Read requests carry only BmsInstance.Adr and no setting values, one for each of the same
        /// fifteen parameter groups that SetParamSetting writes. The equalization read is built by
        /// GetEqualizationParameters.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskMgr = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            SendPack OverChargePack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(OverChargePack);

            SendPack OverDisChargePack = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(OverDisChargePack);

            // In this method the total over-discharge read is queued before the total over-charge
            // read, which is the reverse of the write order in SetParamSetting.
            SendPack TotalOverDisChargePack = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(TotalOverDisChargePack);

            SendPack TotalOverChargePack = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(TotalOverChargePack);

            SendPack ChargeOverCurrentPack = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(ChargeOverCurrentPack);

            SendPack DisChargeOverCurrent1Pack = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(DisChargeOverCurrent1Pack);

            SendPack DisChargeOverCurrent2Pack = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(DisChargeOverCurrent2Pack);

            SendPack BatteryAlarmPack = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(BatteryAlarmPack);

            SendPack BatteryHighTemperaturePack = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(BatteryHighTemperaturePack);

            SendPack BatteryLowTemperaturePack = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(BatteryLowTemperaturePack);

            SendPack ShortCircuitPack = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(ShortCircuitPack);

            SendPack EqualizationPack = GetEqualizationParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(EqualizationPack);

            SendPack SingleHibernatePack = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(SingleHibernatePack);

            SendPack MOSFETHighTemperaturePack = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(MOSFETHighTemperaturePack);

            SendPack AmbientTemperaturePack = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(AmbientTemperaturePack);
        }


        /// <summary>
        /// 加热器设置
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public SendPack SetHeating(BMS bms)
        {
            // Builds command 0xF6 with a five-byte payload taken from
            // this.BmsInstance.SystemCfgs[11]. Byte 0 is a flag and bytes 1–4 hold two scaled
            // values.
            SendPack sendPack = new SendPack();
            UInt16 cmd = 0xF6;
            byte[] data = new byte[5];
            // Byte 0 is 0x01 when Configs[0].BValue is true and 0x00 in every other case.
            data[0] = (byte)(this.BmsInstance.SystemCfgs[11].Configs[0].BValue == true ? 0x01 : 0x00);
            // Each value has 273 added and is then multiplied by 10, and it is written high byte
            // first. For example, SetValue 25 gives (25+273)*10 = 2980 = 0x0BA4, so data[1] is
            // 0x0B and data[2] is 0xA4. The int cast drops any fraction that is left after
            // scaling.
            data[1] = (byte)((int)((this.BmsInstance.SystemCfgs[11].Configs[1].SetValue + 273) * 10) >> 8);
            // The byte cast keeps only the low 8 bits of the scaled value, which completes the
            // big-endian pair.
            data[2] = (byte)((int)((this.BmsInstance.SystemCfgs[11].Configs[1].SetValue + 273) * 10));
            // Configs[2] is encoded the same way into bytes 3 and 4.
            data[3] = (byte)((int)((this.BmsInstance.SystemCfgs[11].Configs[2].SetValue + 273) * 10) >> 8);
            data[4] = (byte)((int)((this.BmsInstance.SystemCfgs[11].Configs[2].SetValue + 273) * 10));
            byte[] command = GenCommand(data, BmsInstance.Adr, (byte)cmd);
            sendPack.Command = command;
            sendPack.Cmd = (byte)cmd;
            return sendPack;
        }
        public SendPack GetHeating(byte adr)
        {
            // Command 0xF7 is sent with an empty payload, so the frame carries only the address
            // and the command code.
            SendPack sendPack = new SendPack();
            UInt16 cmd = 0xF7;
            byte[] command = GenCommand(new byte[0] { }, adr, (byte)cmd);
            sendPack.Command = command;
            sendPack.Cmd = (byte)cmd;
            return sendPack;
        }

        /// <summary>
        /// 获取协议序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Command 0x60 is sent with an empty payload to the given address.
            SendPack sendPack = new SendPack();
            UInt16 cmd = 0x60;
            byte[] command = GenCommand(new byte[0] { }, adr, (byte)cmd);
            sendPack.Command = command;
            sendPack.Cmd = (byte)cmd;
            return sendPack;
        }
        /// <summary>
        /// 读取协议名称 根据CAN协议序列号和485协议序列号
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="adr"></param>
        /// <param name="start"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // Builds a 0x61 payload laid out as language byte, protocol-type byte, count byte,
            // then one serial byte per protocol. If protocolType is neither CAN nor _485, or num
            // is zero or less, no branch runs and the method returns a SendPack without Command,
            // Cmd or PackCommand set.
            SendPack sendPack = new SendPack();
            UInt16 cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> tempList = new List<ProtocolItem>();
                // Skip/Take can return fewer than num items near the end of the list, and num is
                // then cut to that count.
                tempList = this.BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // num is replaced by the number of items actually taken. For example, a 10-item
                // list with start 8 and num 5 yields 2 items, so num becomes 2 and the buffer is 5
                // bytes long.
                num = tempList.Count;
                // Three header bytes plus one byte per serial.
                byte[] TxBuffer = new byte[num + 3];

                // ZH_CN is encoded as 0x00 and every other language as 0x01.
                TxBuffer[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0x00 : (byte)0x01;
                TxBuffer[1] = (byte)ProtocolTypeEnum.CAN;
                // The count is cast to a single byte, so only its low 8 bits are sent.
                TxBuffer[2] = (byte)num;
                for (int i = 0; i < num; i ++)
                {
                    TxBuffer[i + 3] = tempList[i].ProtocolSerial;
                }
                byte[] command = GenCommand(TxBuffer, adr, (byte)cmd);
                sendPack.Command = command;
                sendPack.Cmd = (byte)cmd;
                // PackCommand keeps the unframed payload next to the framed Command. Only these
                // two branches set it.
                sendPack.PackCommand = TxBuffer;
                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> tempList = new List<ProtocolItem>();
                // The same applies here to RS485ProtocolList.
                tempList = this.BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = tempList.Count;
                byte[] TxBuffer = new byte[num + 3];

                // Same header layout as the CAN branch, with the protocol-type byte set to _485.
                TxBuffer[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0x00 : (byte)0x01;
                TxBuffer[1] = (byte)ProtocolTypeEnum._485;
                TxBuffer[2] = (byte)num;
                for (int i = 0; i < num; i ++)
                {
                    TxBuffer[i + 3] = tempList[i].ProtocolSerial;
                }
                byte[] command = GenCommand(TxBuffer, adr, (byte)cmd);
                sendPack.Command = command;
                sendPack.Cmd = (byte)cmd;
                sendPack.PackCommand = TxBuffer;
                return sendPack;
            }

            // This is reached only when neither branch matched, and it returns the empty SendPack
            // created at the top of the method.
            return sendPack;
        }


        /// <summary>
        /// Command 0x43 is sent with an empty payload. The address is clamped first, so 0 and 1
        /// pass unchanged and any higher value becomes 1. For example, adr 5 is sent as address 1.
        /// </summary>
        public override SendPack GetMileage(byte adr)
        {
            SendPack sendPack = new SendPack();
            UInt16 cmd = 0x43;
            byte addr;
            if (adr <= 1)
            { addr = adr; }
            else
            { addr = 1; }
            byte[] command = GenCommand(new byte[0] { }, addr, (byte)cmd);
            sendPack.Command = command;
            sendPack.Cmd = (byte)cmd;
            return sendPack;
        }

        /// <summary>
        /// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData, asked with
        /// this protocol's 0x43 request.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            // Because it delegates, the same address clamp applies here, and any adr above 1 goes
            // out as address 1.
            return GetMileage(adr);
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Command 0xC6 is sent with an empty payload.
            SendPack sendPack = new SendPack();
            UInt16 cmd = 0xc6;
            byte[] command = GenCommand(new byte[0] { }, adr, (byte)cmd);
            sendPack.Command = command;
            sendPack.Cmd = (byte)cmd;
            // This is the only packet in this file that is marked IsPolling.
            sendPack.IsPolling = true;
            return sendPack;
        }
    }
}
