/*
 * Builds the request frames this RS-485 protocol sends to a battery management unit, and queues
 * the parameter write and read batches on the shared TaskManager. Each builder creates a SendPack
 * and picks a one-byte command code. It wraps an optional payload with the device address through
 * GenCommand, then stores both the framed bytes and the code on the pack. The write and read
 * batches each queue fifteen packs in a fixed order and reset BmsInstance.ReadStatu to a localized
 * progress string. The protocol-name query slices a protocol list held on BmsInstance and encodes
 * the chosen serial numbers as its payload.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using LorlaTec.Enums;
using LorlaTec.Abstract;
using LorlaTec.Model.Setting;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V11 : RS485Protocal
    {
        /// <summary>
        /// Queues every parameter write in one batch, each pack built from the current values held
        /// on BmsInstance; this method only enqueues, so the frames go out later through
        /// TaskManager in the order listed.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" suffix matches the fifteen packs queued below, so adding or removing a
            // pack here leaves that count wrong.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack pack_1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_1);
            SendPack pack_2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_2);
            SendPack pack_3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_3);
            SendPack pack_4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_4);
            SendPack pack_5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_5);
            SendPack pack_6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_6);
            SendPack pack_7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_7);
            SendPack pack_8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack_8);
            SendPack pack_9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_9);
            SendPack pack_10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_10);
            SendPack pack_11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_11);
            SendPack pack_12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_12);
            SendPack pack_13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack_13);
            SendPack pack_14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_14);
            SendPack pack_15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack_15);
        }

        /// <summary>
        /// Mirrors SetParamSetting but each request carries only the device address. Note that the
        /// total over-discharge read is queued before the total over-charge read, the reverse of
        /// the write order.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Progress starts at zero of the fifteen reads queued below, matching the write batch.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack pack_1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_1);
            SendPack pack_2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_2);
            SendPack pack_3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_3);
            SendPack pack_4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_4);
            SendPack pack_5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_5);
            SendPack pack_6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_6);
            SendPack pack_7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_7);
            SendPack pack_8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_8);
            SendPack pack_9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_9);
            SendPack pack_10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_10);
            SendPack pack_11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_11);
            SendPack pack_12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_12);
            SendPack pack_13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_13);
            SendPack pack_14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_14);
            SendPack pack_15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack_15);
        }

        /// <summary>
        /// Requests the device's protocol serial list with command 0x60 and an empty payload.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();

            byte cmd = 0x60;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Asks for protocol names with command 0x61. The payload is byte 0 for language (0 for
        /// ZH_CN, 1 for any other), byte 1 for the list type (0x00 CAN, 0x01 RS-485) and byte 2 for
        /// the item count, followed by one serial per item. For example, start 2 and num 3 over a
        /// four-item list gives Skip(2).Take(3) two items, so num becomes 2 and the payload is 5
        /// bytes long.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> protocolItems = new List<ProtocolItem>();

                protocolItems = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = protocolItems.Count;
                // If the list slice holds fewer than num items past start, num is cut to that
                // count.
                byte[] data = new byte[num + 3];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = 0x00;
                // A count above 255 keeps only its low eight bits in this byte.
                data[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = (protocolItems[i].ProtocolSerial);
                }

                byte[] command = GenCommand(data, adr, cmd);
                pack.Command = command;
                pack.Cmd = cmd;
                // PackCommand holds the bare payload, without the framing GenCommand adds.
                pack.PackCommand = data;
                return pack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> protocolItems = new List<ProtocolItem>();

                protocolItems = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                // As in the CAN branch, num shrinks to the number of items the slice actually
                // returned.
                num = protocolItems.Count;
                byte[] data = new byte[num + 3];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = 0x01;
                data[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = (protocolItems[i].ProtocolSerial);
                }

                byte[] command = GenCommand(data, adr, cmd);
                pack.Command = command;
                pack.Cmd = cmd;
                pack.PackCommand = data;
                return pack;
            }
            // Reached when num is zero or negative, or the protocol type is neither CAN nor
            // RS-485; the pack comes back with no Command and Cmd unset.
            return pack;
        }

        public override SendPack GetMileage(byte adr)
        {
            SendPack pack = new SendPack();

            byte cmd = 0x43;

            // Any address above 1 is sent as 1, while 0 and 1 pass through unchanged; for example,
            // adr 5 produces a frame addressed to 1.
            byte adrTmp = (adr > 1 ? (byte)1 : adr);

            // The 0x43 request carries no payload, only the clamped address and the command code.
            byte[] command = GenCommand(new byte[] { }, adrTmp, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData, asked with
        /// this protocol's 0x43 request.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            // Because this reuses GetMileage's frame, the same address clamp to 1 applies to
            // summary requests.
            return GetMileage(adr);
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack pack = new SendPack();

            // Command 0xC6 with an empty payload asks for the software version information.
            byte cmd = 0xC6;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            // Among the builders in this file, only this one marks its pack as polling.
            pack.IsPolling = true;
            return pack;
        }
    }
}
