/*
 * Builds and queues the command packets for one RS232 battery-management protocol. SetParamSetting
 * turns the current BmsInstance into fifteen write packets, and GetParamSetting queues fifteen
 * read packets addressed by BmsInstance.Adr. Both hand their packets to the TaskManager resolved
 * from BootStrapper, which sends them in the order they were enqueued. The remaining overrides
 * either frame an empty 0x00 command for the given address or return no packet.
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
    /// <summary>
    /// HS-Pace 232串口通信协议
    /// </summary>
    public partial class TALREBEX_232_BP_V16 : RS232Protocal
    {
        /// <summary>
        /// Sets a localized "Writing" status with a 0/15 progress counter, then builds and enqueues
        /// one packet per parameter group. There are exactly fifteen enqueues, matching the literal
        /// total in the status text. That text is written by hand, so it does not change if the
        /// list below changes.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Progress starts at zero here and is only reset by this line. Any later progress
            // updates must come from whatever consumes the queue.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each write builder receives the whole BmsInstance, not just its address. The read
            // builders in GetParamSetting receive only Adr.
            var packSetSingleOverChgPa = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetSingleOverChgPa);

            var packSetSingleOverDisChgPa = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetSingleOverDisChgPa);

            var packSetTotalOverChgPa = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetTotalOverChgPa);

            var packSetTotalOverDisChgPa = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetTotalOverDisChgPa);

            var packSetChgOverCurrPa = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetChgOverCurrPa);

            var packSetDisChgOverCurr1Pa = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetDisChgOverCurr1Pa);

            var packSetDisChgOverCurr2Pa = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetDisChgOverCurr2Pa);

            // Packets go onto the queue in the order of these calls, one after another. Moving a
            // pair of lines changes the order in which the device receives the writes.
            var packSetFullPaBatAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(packSetFullPaBatAlarm);

            var packSetBatHighTempPa = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetBatHighTempPa);

            var packSetBatLowTempPa = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetBatLowTempPa);

            var packSetShortCirculDelayPa = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetShortCirculDelayPa);

            var packSetEqualPa = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetEqualPa);

            var packSetSingleHibernate = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(packSetSingleHibernate);

            var packSetMosFetHighTempPa = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetMosFetHighTempPa);

            var packSetAmbientTemperature = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packSetAmbientTemperature);
        }

        /// <summary>
        /// Sets a localized "Reading" status with a 0/15 progress counter, then enqueues fifteen
        /// read requests, one per parameter group. This covers the same groups that SetParamSetting
        /// writes.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            // Read requests need only the device address, so no values from BmsInstance go into
            // these packets.
            var packGetSingleOverChgPa = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetSingleOverChgPa);

            var packGetSingleOverDisChgPa = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetSingleOverDisChgPa);

            var packGetTotalOverDisChgPa = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetTotalOverDisChgPa);

            var packGetTotalOverChgPa = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetTotalOverChgPa);

            var packGetChgOverCurrPa = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetChgOverCurrPa);

            var packGetDisChgOverCurr1Pa = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetDisChgOverCurr1Pa);

            var packGetDisChgOverCurr2Pa = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetDisChgOverCurr2Pa);

            var packGetFullPaBatAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetFullPaBatAlarm);

            var packGetBatHighTempPa = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetBatHighTempPa);

            var packGetBatLowTempPa = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetBatLowTempPa);

            var packGetShortCirculDelayPa = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetShortCirculDelayPa);

            var packGetEqualPa = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetEqualPa);

            var packGetSingleHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetSingleHibernate);

            var packGetMosFetHighTempPa = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetMosFetHighTempPa);

            // Ambient temperature is the fifteenth and last request, which brings the count up to
            // the 15 shown in the status.
            var packGetAmbientTemperature = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packGetAmbientTemperature);
        }

        /// <summary>
        /// Frames command code 0x00 with an empty payload for the given address. Cmd stores the
        /// same code that GenCommand put into Command.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var package = new SendPack();
            byte protocol = 0x00;
            // The empty array means the frame carries only the address and the command code, with
            // no data bytes.
            var data = GenCommand(new List<byte>().ToArray(), adr, protocol);
            package.Command = data;
            package.Cmd = protocol;
            return package;
        }

        /// <summary>
        /// The language, protocolType, start and end arguments are not used. For the same adr, the
        /// packet is byte-for-byte the one GetProtocolSerials builds.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr,
            int start, int end)
        {
            var package = new SendPack();
            byte protocol = 0x00;
            // This passes the same empty payload and 0x00 code as GetProtocolSerials. As a result,
            // nothing in this packet tells the two requests apart.
            var data = GenCommand(new List<byte>().ToArray(), adr, protocol);
            package.Command = data;
            package.Cmd = protocol;
            return package;
        }

        /// <summary>
        /// No packet is built for this protocol. Callers receive null and must handle that before
        /// using Command or Cmd.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
    }
}
