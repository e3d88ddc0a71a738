/*
 * Builds the outgoing command packets for this RS232 protocol: the bulk parameter write and read,
 * the protocol serial and protocol name queries, and the software version poll. SetParamSetting
 * and GetParamSetting share the BmsInstance state. They set its ReadStatu text, then build fifteen
 * packets and enqueue them one by one, in a fixed order, on the TaskManager resolved from
 * BootStrapper. The remaining methods each build a single packet through GenCommand from a board
 * address, a command byte and a payload. They return that packet without enqueueing it.
 */
namespace LorlaTec.Protocols
{
    using System.Collections.Generic;
    using System.Linq;
    using LorlaTec.Model;
    using LorlaTec.Interface;
    using System.IO.Ports;
    using LorlaTec.Service;
    using LorlaTec.Enums;
    using LorlaTec.Abstract;
    using Microsoft.CSharp.RuntimeBinder;
    using LorlaTec.Model.Setting;

    public partial class TALREBEX_232_BP_V24
        : RS232Protocal
    {

        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The status is set before anything is queued, and its "(0/15)" counter matches the
            // fifteen packets enqueued below. The write packets are built from the values held on
            // BmsInstance, not just its address.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack pack0 = SetSingleOverChargeParameters(BmsInstance);
            // Each packet is enqueued right after it is built, so the queue order is exactly the
            // order of these calls.
            taskManager.Transfer_Enqueue(pack0);

            SendPack pack = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack);

            SendPack pack8 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack8);

            SendPack pack2 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack2);

            SendPack pack1 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack1);

            SendPack pack3 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack3);

            SendPack pack4 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack4);

            SendPack pack5 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack5);

            SendPack pack6 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack6);

            SendPack pack7 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack7);

            SendPack pack9 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack9);

            SendPack pack10 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack10);

            SendPack pack11 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack11);

            SendPack pack12 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack12);

            SendPack pack13 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack13);
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Read requests carry only the board address; the values come back in the device's
            // replies.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            //单体过压
            SendPack pack0 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack0);

            SendPack pack = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack);

            // In the read sequence, total over-discharge is requested before total over-charge,
            // which is the reverse of the write sequence above.
            SendPack pack2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);

            SendPack pack8 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack8);

            SendPack pack1 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack1);

            SendPack pack3 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack3);

            SendPack pack4 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);

            SendPack pack5 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack5);

            SendPack pack6 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack6);

            SendPack pack7 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);

            SendPack pack9 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);

            SendPack pack10 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack10);

            SendPack pack11 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);

            SendPack pack12 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack12);

            SendPack pack13 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack13);
        }

        /// <summary>
        /// 获取通讯序号
        /// </summary>
        /// <param name="adr">板号</param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            // Command 0x60 with an empty payload; GenCommand adds the address and command byte to
            // form the frame.
            byte cmd = 0x60;

            byte[] sendData = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = sendData;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <param name="language">语言的索引下标</param>
        /// <param name="protocolType">协议的类型。CAN还是485通讯</param>
        /// <param name="adr">板号</param>
        /// <param name="start">要获取的协议的起始索引下标</param>
        /// <param name="num">要获取的协议的个数</param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x61;

            // Both branches build the same payload layout: [language flag, link flag, count,
            // serial...]. The only difference is the link flag, which is 0 for CAN and 1 for 485.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                // Skip and Take clamp to the list, so num is reduced to the number of items
                // actually taken. For example, start=2 and num=5 over a list of 4 items gives 2
                // items, num=2, and a 5-byte payload [lang, 0, 2, s2, s3].
                List<ProtocolItem> CANProtocols = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = CANProtocols.Count;
                byte[] data = new byte[num + 3];
                // ZH_CN maps to 0, and every other language maps to 1.
                data[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0 : (byte)1;
                data[1] = 0;
                // The count is sent as a single byte, so only the low 8 bits of num are kept.
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    // The list holds at most num items, and num was cut to its count above.
                    data[i + 3] = CANProtocols[i].ProtocolSerial;
                }


                byte[] sendData = GenCommand(data, adr, cmd);

                pack.Command = sendData;
                pack.Cmd = cmd;
                // PackCommand keeps the raw payload next to the framed Command.
                pack.PackCommand = data;
                return pack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                // If start is past the end of the list, num becomes 0. A 3-byte payload with a
                // count of 0 is still framed and returned.
                List<ProtocolItem> RS485Protocols = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = RS485Protocols.Count;
                byte[] data = new byte[num + 3];
                data[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0 : (byte)1;
                data[1] = 1;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = RS485Protocols[i].ProtocolSerial;
                }


                byte[] sendData = GenCommand(data, adr, cmd);

                pack.Command = sendData;
                pack.Cmd = cmd;

                pack.PackCommand = data;
                return pack;
            }

            // This line is reached when num is zero or negative, or when protocolType is neither
            // CAN nor _485. The new pack is then returned with Command and Cmd never assigned.
            return pack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack pack = new SendPack();
            // Command 0xC6 with an empty payload, framed for the given address.
            byte cmd = 0xC6;

            byte[] sendData = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = sendData;
            pack.Cmd = cmd;
            // This is the only packet in this file marked as polling.
            pack.IsPolling = true;
            return pack;
        }
    }
}
