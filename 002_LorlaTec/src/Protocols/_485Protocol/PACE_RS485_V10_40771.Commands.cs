/*
 * Builds the RS485 command frames this protocol sends to a battery management unit, both to read
 * and write its protection settings and to identify the protocol. The two bulk methods resolve the
 * TaskManager and set a localized progress text on BmsInstance. Each then creates fifteen SendPack
 * frames through per-parameter builder methods and enqueues them one after another with
 * Transfer_Enqueue. The write path builds its frames from the whole BmsInstance, while the read
 * path passes only the device address. The identification methods wrap an empty payload with
 * command byte 0x00 through GenCommand.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
namespace LorlaTec.Protocols._485Protocol
{
    public partial class PACE_RS485_V10_40771 : RS485Protocal
    {
        public override void SetParamSetting()
        {
            // Packs go to the TaskManager resolved from BootStrapper; this method only queues them
            // and returns without waiting for any reply.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The status becomes the localized "Writing" text followed by "(0/15)", where 15
            // matches the number of packs queued below, pack through pack14.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing")
                + "(" + 0 + "/" + 15 + ")";
            // Packs are enqueued in this fixed call order, from single-cell over-charge through
            // ambient temperature, and each write builder receives the full BmsInstance as its
            // source of values.
            SendPack pack = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack);
            SendPack pack1 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack1);
            SendPack pack2 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack2);
            SendPack pack3 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack3);
            SendPack pack4 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack4);
            SendPack pack5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack5);
            SendPack pack6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack6);
            SendPack pack7 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack7);
            SendPack pack8 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack8);
            SendPack pack9 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack9);
            SendPack pack10 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack10);
            SendPack pack11 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack11);
            SendPack pack12 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack12);
            SendPack pack13 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack13);
            SendPack pack14 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack14);
        }

        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Uses the same progress format as SetParamSetting but with the "Reading" text, and
            // fifteen read requests follow.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading")
                + "(" + 0 + "/" + 15 + ")";
            // Read builders take only the device address, because a read request carries no
            // setting values.
            SendPack pack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack);
            SendPack pack1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack1);
            SendPack pack2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);
            SendPack pack3 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack3);
            SendPack pack4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);
            SendPack pack5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack5);
            SendPack pack6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack6);
            SendPack pack7 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);
            SendPack pack8 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack8);
            SendPack pack9 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);
            SendPack pack10 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack10);
            SendPack pack11 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);
            SendPack pack12 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack12);
            SendPack pack13 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack13);
            SendPack pack14 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack14);
        }

        /// <summary>
        /// Requests the protocol serial data with command byte 0x00 and an empty payload.
        /// GenCommand turns the payload, address and command byte into the frame bytes, and Cmd is
        /// stored on the pack next to the frame.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// The language, protocolType, start and end arguments are not used. For a given address,
        /// every call therefore produces the same 0x00 frame as GetProtocolSerials.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            // 请求电池当前协议名称数据
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Always returns null, so on this protocol callers receive no pack for this request.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
    }
}
