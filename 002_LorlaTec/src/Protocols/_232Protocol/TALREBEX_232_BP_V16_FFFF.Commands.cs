/*
 * Builds BMS command packets for one serial protocol and hands them to the shared TaskManager.
 * SetParamSetting and GetParamSetting each enqueue fifteen parameter packets in a fixed order. The
 * write builders take the whole BmsInstance, while the read builders take only its address. Each
 * of the two first sets BmsInstance.ReadStatu to a localized progress text starting at (0/15).
 * GetProtocolSerials and GetProtocolNames each build a single packet through GenCommand from an
 * address, a command byte and a payload, and return it to the caller instead of enqueuing it.
 * GetPaceSoftwareVersionInformation produces no packet.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;
using Model=LorlaTec.Model;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V16_FFFF : RS232Protocal
    {

        /// <summary>
        /// Enqueues one write packet per parameter group, fifteen in all. Each builder reads the
        /// values to send from BmsInstance, so that object must already hold the edited settings
        /// when this runs.
        /// </summary>
        public override void SetParamSetting()
        {
            // TaskManager is resolved from the container on each call rather than kept in a field,
            // and every packet built below goes through its Transfer_Enqueue in the order written.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The (0/15) suffix matches the fifteen packets enqueued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

           var SendPackSingleOverChargeParameters = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackSingleOverChargeParameters);

            var SendPackSingleOverDisChargeParameters = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackSingleOverDisChargeParameters);

            var SendPackTotalOverChargeParameters = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackTotalOverChargeParameters);

            var SendPackTotalOverDisChargeParameters = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackTotalOverDisChargeParameters);

            var SendPackChargeOverCurrentParameters = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackChargeOverCurrentParameters);

            var SendPackDisChargeOverCurrent1Parameters = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackDisChargeOverCurrent1Parameters);

            var SendPackDisChargeOverCurrent2Parameters = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackDisChargeOverCurrent2Parameters);

            var SendPackFullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackFullParametersAndBatteryAlarm);

            var SendPackBatteryHighTemperatureParameters = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackBatteryHighTemperatureParameters);

            var SendPackBatteryLowTemperatureParameters = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackBatteryLowTemperatureParameters);

            var SendPackShortCircuitDelayParameters = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackShortCircuitDelayParameters);

            var SendPackEqualizationParameters = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackEqualizationParameters);

            var SendPackSingleHibernateParameter = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackSingleHibernateParameter);

            var SendPackMOSFETHighTemperatureParameters = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackMOSFETHighTemperatureParameters);

            var SendPackAmbientTemperatureParameters = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SendPackAmbientTemperatureParameters);

        }

        /// <summary>
        /// Mirror of SetParamSetting that queues the fifteen read requests, each built from
        /// BmsInstance.Adr alone. The total over-discharge read is queued before the total
        /// over-charge read, the reverse of the write order; the other groups keep the same
        /// sequence.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            var SendPackSingleOverChargeParameters = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackSingleOverChargeParameters);

            var SendPackSingleOverDisChargeParameters = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackSingleOverDisChargeParameters);
          
            var SendPackTotalOverDisChargeParameters = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackTotalOverDisChargeParameters);
           
            var SendPackTotalOverChargeParameters = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackTotalOverChargeParameters);

            var SendPackChargeOverCurrentParameters = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackChargeOverCurrentParameters);

            var SendPackDisChargeOverCurrent1Parameters = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackDisChargeOverCurrent1Parameters);

            var SendPackDisChargeOverCurrent2Parameters = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackDisChargeOverCurrent2Parameters);

            var SendPackFullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackFullParametersAndBatteryAlarm);

            var SendPackBatteryHighTemperatureParameters = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackBatteryHighTemperatureParameters);
           
            var SendPackBatteryLowTemperatureParameters = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackBatteryLowTemperatureParameters);

            var SendPackShortCircuitDelayParameters = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackShortCircuitDelayParameters);

            // The equalization request comes from GetEqualizationParameters rather than a Read
            // builder, but like the others it takes only the address.
            var SendPackEqualizationParameters = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackEqualizationParameters);

            var SendPackSingleHibernateParameter = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackSingleHibernateParameter);

            var SendPackMOSFETHighTemperatureParameters = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackMOSFETHighTemperatureParameters);

            var SendPackAmbientTemperatureParameters = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SendPackAmbientTemperatureParameters);
        }

        /// <summary>
        /// Builds command 0x60 with an empty payload, so the frame from GenCommand carries only the
        /// address and command byte; PackCommand is left unset.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x60;
            byte[] cmdbyte = GenCommand(new byte[0], adr, cmd);

            sendPack.Command = cmdbyte;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Builds command 0x61 for a slice of protocol entries beginning at index start. The
        /// payload puts a language flag in byte 0, the list type in byte 1 and the entry count in
        /// byte 2, followed by one serial byte per entry. The language flag is 0 for ZH_CN and 1
        /// for any other language. The list type is 0 for the CAN list and 1 for the 485 list. Any
        /// other protocol type, or a num of zero or less, returns an empty SendPack with no Command
        /// or Cmd set.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> protocols = new List<ProtocolItem>();
                // Take returns fewer than num items near the end of the list; num is cut to that count.
                protocols = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = protocols.Count;
                // Example: a 9-entry list with start 4 and num 10 yields 5 entries after Skip and
                // Take, so num becomes 5 and cmddata has 8 bytes. If start is past the end, num
                // becomes 0 and a 3-byte payload with count 0 is still built, because the num > 0
                // check ran before trimming.
                byte[] cmddata = new byte[num + 3];
                cmddata[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                cmddata[1] = (byte)(0);
                cmddata[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    // The cast keeps only the low 8 bits of ProtocolSerial, so each serial fills
                    // exactly one payload byte.
                    cmddata[i + 3] = (byte)(protocols[i].ProtocolSerial);
                }
                byte[] cmdbyte = GenCommand(cmddata, adr, cmd);

                sendPack.Command = cmdbyte;
                sendPack.Cmd = cmd;
                // PackCommand keeps the raw payload alongside the framed Command built from it.
                sendPack.PackCommand = cmddata;

                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                // Same layout and trimming as the CAN branch, but the entries come from
                // RS485ProtocolList and byte 1 is set to 1.
                List<ProtocolItem> protocols = new List<ProtocolItem>();
                protocols = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocols.Count;
                byte[] cmddata = new byte[num + 3];
                cmddata[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                cmddata[1] = (byte)(1);
                cmddata[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    cmddata[i + 3] = (byte)(protocols[i].ProtocolSerial);
                }

                byte[] cmdbyte = GenCommand(cmddata, adr, cmd);

                sendPack.Command = cmdbyte;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = cmddata;

                return sendPack;
            }
            else
            {
                return sendPack;
            }
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Returns null, so callers of this protocol receive no packet for this request and
            // must not use the result as a SendPack.
            return null;
        }
    }
}
