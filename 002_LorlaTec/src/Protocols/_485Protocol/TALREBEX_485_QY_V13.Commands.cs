/*
 * Builds the RS-485 request packets for this battery protocol and hands them to the TaskManager
 * resolved from BootStrapper. The parameter write and read methods first set BmsInstance.ReadStatu
 * to a progress label, then enqueue a fixed series of packets made by per-group helper methods.
 * The single-request builders pass a command code and an optional payload to GenCommand, and store
 * the framed bytes in a SendPack together with that code in Cmd. The protocol-name request takes a
 * slice of the CAN or RS-485 protocol list held by BmsInstance and sends it as a counted payload.
 */
using LorlaTec.Enums;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;
using LorlaTec.Abstract;
using LorlaTec.Interface;

namespace LorlaTec.Protocols._485Protocol
{
    /**
     * HS-PACE 项目一通信协议
     */
    public partial class TALREBEX_485_QY_V13 : RS485Protocal
    {
        #region 设置参数
        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // Packets go to Transfer_Enqueue in the order written below. Moving a call changes the
            // order in which the groups are handed over.
            TaskManager sendManager = BootStrapper.Resolve<TaskManager>();
            
            //单体过充开始(2)

            //单体过充恢复(2)

            //单体过放开始(2)

            //单体过放恢复(2)

            //总压过放开始(2)

            //总压过放恢复(2)

            //总压过充开始(2)

            //总压过充恢复(2)

            //充电过流开始(2)

            //充电过流恢复(2)

            //放电过流开始一(2)

            //放电过流恢复一(2)

            //放电过流开始二(2)

            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each write helper receives the whole BmsInstance, while the read helpers receive
            // only its address. The "(0/15)" in the status label matches the fifteen write packets
            // enqueued in this method.
            SendPack cpack14 = SetSingleOverChargeParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack14);

            // Each alarm group's start and recovery values, listed in the comments above, go out
            // as one packet per group.
            SendPack cpack15 = SetSingleOverDisChargeParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack15);

            // Total over-charge goes out before total over-discharge here, which is the reverse of
            // the read order in GetParamSetting.
            SendPack cpack16 = SetTotalOverChargeParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack16);

            SendPack cpack17 = SetTotalOverDisChargeParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack17);

            // Charge over-current has one packet, and discharge over-current is split into two
            // levels, each with its own packet.
            SendPack cpack20 = SetChargeOverCurrentParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack20);

            SendPack cpack21 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack21);

            SendPack cpack22 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack22);

            //满电参数(2)

            //电池报警(2)

            SendPack cpack23 = SetFullParametersAndBatteryAlarm(BmsInstance);
            // The full-charge parameters and the battery alarm setting share this single packet.
            sendManager.Transfer_Enqueue(cpack23);


            //电池告警高温(2)

            //电池过温(2)

            //充电高温限制(2)

            //充电温度过低(2)

            //放电高温限制(2)

            //放电温度过低(2)

            //均衡温度过低(2)

            //环温过高开启风扇(2)

            SendPack cpack19 = SetBatteryHighTemperatureParameters(BmsInstance);
            // The high-temperature packet (cpack19) is enqueued before the low-temperature one
            // (cpack18), so the variable numbers do not follow queue order.
            sendManager.Transfer_Enqueue(cpack19);

            SendPack cpack18 = SetBatteryLowTemperatureParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack18);

            //短路参数(2)

            //均衡参数(2)

            //静置时间(2)

            //MOS高温控制(2)

            SendPack cpack25 = SetShortCircuitDelayParameters(BmsInstance);
            // Short-circuit, equalization, rest-time, MOSFET and ambient-temperature packets close
            // the write sequence in this order.
            sendManager.Transfer_Enqueue(cpack25);

            SendPack cpack26 = SetEqualizationParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack26);

            SendPack cpack27 = SetSingleHibernateParameter(BmsInstance);
            sendManager.Transfer_Enqueue(cpack27);

            SendPack cpack28 = SetMOSFETHighTemperatureParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack28);

            SendPack cpack29 = SetAmbientTemperatureParameters(BmsInstance);
            sendManager.Transfer_Enqueue(cpack29);
          
        }
        #endregion

        #region 读取参数
        /// <summary>
        /// 读取参数
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager sendManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" here matches the fifteen read requests enqueued below, from cpack1 to
            // cpack15.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            // Read requests need only the device address, because these helpers receive nothing
            // else.
            SendPack cpack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack1);

            SendPack cpack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack2);

            // Total over-discharge is read before total over-charge, which is the opposite of the
            // write order in SetParamSetting.
            SendPack cpack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack3);

            SendPack cpack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack4);

            SendPack cpack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack5);

            SendPack cpack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack6);

            SendPack cpack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack7);

            SendPack cpack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack8);

            SendPack cpack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack9);

            SendPack cpack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack10);

            SendPack cpack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack11);

            SendPack cpack12 = GetEqualizationParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack12);

            SendPack cpack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack13);

            SendPack cpack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack14);

            SendPack cpack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            sendManager.Transfer_Enqueue(cpack15);
        }
        #endregion

        #region 获取协议序列号
        /// <summary>
        /// 获取协议序列时，要发送的命令
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // The request carries no payload, so only the address and the command code go into
            // GenCommand.
            SendPack ppack = new SendPack();
            byte cmd = 0x60;
            byte[] commandbyte = GenCommand(new byte[] { }, adr, cmd);
            ppack.Command = commandbyte;
            ppack.Cmd = cmd;
            return ppack;
        }
        #endregion

        #region 获取协议命名
        /// <summary>
        /// 获取协议命名的命令
        /// </summary>
        /// <param name="language"></param>
        /// <param name="protocolType"></param>
        /// <param name="adr"></param>
        /// <param name="start"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // If protocolType is neither CAN nor _485, or num is zero or negative, this SendPack
            // is returned unchanged, with Command and Cmd left unset.
            SendPack ppack = new SendPack();
            byte cmd = 0x61;
            //CAN协议
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                // The payload starts with three header bytes: a language flag, a protocol flag and
                // the item count. One protocol serial byte follows for each item.
                int countlen = 3;
                List<ProtocolItem> items = new List<ProtocolItem>();
                // Take(num) returns fewer items when start + num runs past the end of the list,
                // and num is then cut to that count.
                items = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // Example: if start = 2 and num = 5 but the list holds only 4 items, two items
                // remain, so num becomes 2. The data array is then 5 bytes long: [lang, 0x00, 2,
                // serial of item 2, serial of item 3].
                num = items.Count;
                byte[] data = new byte[num + countlen];
                // ZH_CN maps to 0x00, and every other language maps to 0x01.
                data[0] = (language == LanguageTypeEnum.ZH_CN) ? (byte)0x00 : (byte)0x01;
                // This branch runs only for CAN, so the protocol flag here is always 0x00.
                data[1] = (protocolType == ProtocolTypeEnum.CAN) ? (byte)0x00 : (byte)0x01;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + countlen] = items[i].ProtocolSerial;
                }
                byte[] commandbyte = GenCommand(data, adr, cmd);
                ppack.Command = commandbyte;
                ppack.Cmd = cmd;
                // PackCommand keeps the payload before GenCommand frames it, alongside the framed
                // bytes in Command.
                ppack.PackCommand = data;
                return ppack;
            }
            //485-MODBUS通信协议
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                int countlen = 3;
                List<ProtocolItem> items = new List<ProtocolItem>();
                // The RS-485 list is sliced the same way as the CAN list, so num is cut to the
                // number of items that actually exist.
                items = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = items.Count;
                byte[] data = new byte[num + countlen];
                data[0] = (language == LanguageTypeEnum.ZH_CN) ? (byte)0x00 : (byte)0x01;
                // Inside this branch protocolType is _485, so the flag is always 0x01.
                data[1] = (protocolType == ProtocolTypeEnum.CAN) ? (byte)0x00 : (byte)0x01;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + countlen] = items[i].ProtocolSerial;
                }
                byte[] commandbyte = GenCommand(data, adr, cmd);
                ppack.Command = commandbyte;
                ppack.Cmd = cmd;
                ppack.PackCommand = data;
                return ppack;
            }
            // This fallback return is reached when neither branch matched.
            return ppack;
        }
        #endregion

        #region 获取里程数
        /// <summary>
        /// 获取里程数
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetMileage(byte adr)
        {
            SendPack ppack = new SendPack();
            byte cmd = 0x43;
            // Addresses above 1 are forced to 1, while 0 and 1 pass through unchanged. For
            // example, adr 5 becomes 1. GetSummaryData inherits this because it delegates here.
            adr = (byte)((adr > 1) ? 1 : adr);
            byte[] commandbyte = GenCommand(new byte[] { }, adr, cmd);
            ppack.Command = commandbyte;
            ppack.Cmd = cmd;
            return ppack;
        }

        /// <summary>
        /// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData, asked with
        /// this protocol's 0x43 request.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            // The caller's address goes through GetMileage's clamp, so any address above 1
            // produces the same request.
            return GetMileage(adr);
        }
        #endregion

        #region 获取软件版本信息
        /// <summary>
        /// 获取pace软件版本信息 传输层方式
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack ppack = new SendPack();
            // Like the other no-payload builders, this one sends only the address and command
            // code.
            byte cmd = 0xC6;
            byte[] commandbyte = GenCommand(new byte[] { }, adr, cmd);
            ppack.Command = commandbyte;
            ppack.Cmd = cmd;
            // This is the only builder in this file that sets IsPolling on its SendPack.
            ppack.IsPolling = true;
            return ppack;
        }
        #endregion
    }
}
