/*
 * Builds command packets for a battery management device at a given address and hands them to a
 * shared TaskManager queue. The write and read methods each enqueue fifteen packets in a fixed
 * sequence, one per parameter group, after setting a progress label on BmsInstance. The write
 * builders take the whole BmsInstance, while the read builders take only its address. The
 * remaining methods frame a single request with GenCommand from a payload, the address and a
 * command code, and store that code in Cmd next to the framed bytes.
 */
using System.Collections.Generic;
using System.Linq;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V21 : RS232Protocal
    {
        /// <summary>
        /// Each setter builds its packet from the values currently held on BmsInstance, so those
        /// values must be filled in before this call. Packets go onto the queue in the order
        /// listed.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from the container on every call. This method only
            // enqueues packets and returns without waiting for any of them.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The label is fixed at 0 of 15 and is not advanced here. The total of 15 matches the
            // fifteen packets enqueued below, so it must change if a packet is added or removed.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "("
                   + 0 + "/" + 15 + ")";
            var sendpack1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack1);

            var sendpack2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack2);

            var sendpack3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack3);

            var sendpack4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack4);

            var sendpack5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack5);

            var sendpack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack6);

            var sendpack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack7);

            var sendpack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack8);

            var sendpack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack9);

            var sendpack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack10);

            var sendpack11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack11);

            var sendpack12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack12);

            var sendpack13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack13);

            var sendpack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack14);

            var sendpack15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack15);

        }

        /// <summary>
        /// Mirrors SetParamSetting but passes only BmsInstance.Adr, so no current settings are
        /// needed to request the values.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "("
                   + 0 + "/" + 15 + ")";
            var sendpack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack1);

            var sendpack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack2);

            // Unlike the write sequence, total over-discharge is requested before total
            // over-charge; the other fourteen packets keep the same order as SetParamSetting.
            var sendpack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack3);

            var sendpack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack4);

            var sendpack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack5);

            var sendpack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack6);

            var sendpack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack7);

            var sendpack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack8);

            var sendpack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack9);

            var sendpack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack10);

            var sendpack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack11);

            var sendpack12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack12);

            var sendpack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack13);

            var sendpack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack14);

            var sendpack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack15);

        }

        /// <summary>
        /// Command 0x60 carries an empty payload, so the frame holds only the address and the code.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte cmdcode = 0x60;
            var command = GenCommand(new byte[0], adr, cmdcode);
            sendpack.Command = command;
            sendpack.Cmd = cmdcode;
            return sendpack;
        }

        /// <summary>
        /// The payload is a language byte (0 for ZH_CN, 1 for any other language), a list-type byte
        /// (0 for CAN, 1 for _485), a count byte, and then one ProtocolSerial per selected item.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendpack = new SendPack();
            byte cmdcode = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // Take returns fewer than num items near the end of the list; num is cut to that count.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                // Example: with a 4-item list, start 2 and num 5, Skip leaves two items and num
                // becomes 2. The payload is then 5 bytes: [language, 0, 2, serial of item 2,
                // serial of item 3].
                byte[] param = new byte[num + 3];
                param[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                param[1] = 0;
                param[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    param[i + 3] = list[i].ProtocolSerial;
                }
                var command = GenCommand(param, adr, cmdcode);
                sendpack.Command = command;
                sendpack.Cmd = cmdcode;
                // PackCommand keeps the unframed payload alongside the framed Command.
                sendpack.PackCommand = param;
                return sendpack;
            }
            // This branch differs from the CAN branch only in its source list and in writing 1 to
            // byte 1.
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // The same applies here to RS485ProtocolList.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                byte[] param = new byte[num + 3];
                param[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                param[1] = 1;
                param[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    param[i + 3] = list[i].ProtocolSerial;
                }
                var command = GenCommand(param, adr, cmdcode);
                sendpack.Command = command;
                sendpack.Cmd = cmdcode;
                sendpack.PackCommand = param;
                return sendpack;
            }
            // Any other protocolType, or a num of zero or less, returns a SendPack with Command,
            // Cmd and PackCommand left at their defaults, and GenCommand is never called.
            return sendpack;
        }

        /// <summary>
        /// Command 0xC6 carries an empty payload. It is the only request in this file that sets
        /// IsPolling.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte cmdcode = 0xC6;
            var command = GenCommand(new byte[0], adr, cmdcode);
            sendpack.Command = command;
            sendpack.Cmd = cmdcode;
            // None of the other packets built in this file set this flag.
            sendpack.IsPolling = true;
            return sendpack;
        }
    }
}
