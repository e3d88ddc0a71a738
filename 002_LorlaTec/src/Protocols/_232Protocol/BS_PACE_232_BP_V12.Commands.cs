/*
 * Builds and queues the request packs that read and write a battery management unit's protection
 * parameters over an RS-232 link. GetParamSetting and SetParamSetting each resolve the shared
 * TaskManager, set a progress text on BmsInstance, and then hand it fifteen request packs one
 * after another, each built by a per-group helper of this class. Read requests need only the unit
 * address, while write requests take the whole BmsInstance, so the values sent come from its
 * current settings. The other overrides return null or a pack that GenCommand builds around an
 * empty payload.
 */
namespace LorlaTec.Protocols._232Protocol
{
    using LorlaTec.Abstract;
    using LorlaTec.Interface;
    using LorlaTec.Model;
    using LorlaTec.Model.Setting;
    using LorlaTec.Service;

    public partial class BS_PACE_232_BP_V12 : RS232Protocal
    {
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        /// <summary>
        /// Queues one read request per parameter group, fifteen in all. The count matches the
        /// "(0/15)" progress text, so adding or removing a group means changing that text as well.
        /// </summary>
        public override void GetParamSetting()
        {
            // The TaskManager is resolved from the container on every call rather than held in a
            // field of this class.
            TaskManager tkMgr = BootStrapper.Resolve<TaskManager>();
            // Progress starts at zero of fifteen, and the prefix text is looked up by resource key
            // rather than written in directly.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            // Each pack is addressed to BmsInstance.Adr and queued right after it is built, so the
            // groups are handed over in exactly the order of these calls.
            LorlaTec.Interface.SendPack sendPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(sendPack);
            LorlaTec.Interface.SendPack singleOverDisCharge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(singleOverDisCharge);
            LorlaTec.Interface.SendPack totalOverDisCharge = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(totalOverDisCharge);
            LorlaTec.Interface.SendPack totalOverCharge = ReadTotalOverChargeParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(totalOverCharge);
            LorlaTec.Interface.SendPack chargeOverCurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(chargeOverCurrent);
            LorlaTec.Interface.SendPack disChargeOverCurrent1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(disChargeOverCurrent1);
            LorlaTec.Interface.SendPack disChargeOverCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(disChargeOverCurrent2);
            LorlaTec.Interface.SendPack fullAndAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(fullAndAlarm);
            LorlaTec.Interface.SendPack batteryHighTemperature = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(batteryHighTemperature);
            LorlaTec.Interface.SendPack batteryLowTemperature = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(batteryLowTemperature);
            LorlaTec.Interface.SendPack shortCircuitDelay = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(shortCircuitDelay);
            LorlaTec.Interface.SendPack equalization = GetEqualizationParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(equalization);
            LorlaTec.Interface.SendPack singleHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(singleHibernate);
            LorlaTec.Interface.SendPack mosfetHighTemperature = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(mosfetHighTemperature);
            LorlaTec.Interface.SendPack ambientTemperature = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            tkMgr.Transfer_Enqueue(ambientTemperature);
        }

        /// <summary>
        /// Builds a pack with command byte 0 and an empty payload for the given address. Cmd
        /// repeats the same byte that was passed to GenCommand.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0;
            // new byte[0] hands GenCommand a zero-length payload rather than null.
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Built the same way as GetProtocolNames: an empty payload, command byte 0, addressed to
        /// adr.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Queues fifteen write requests, each built from the values currently held in BmsInstance,
        /// so those values must be set before this runs. Total overcharge is queued before total
        /// over-discharge here, which is the reverse of their order in GetParamSetting.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager tkMgr = BootStrapper.Resolve<TaskManager>();
            // Starts the progress text at zero of fifteen under the "Writing" key, mirroring the
            // read path.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each Set helper receives the whole BmsInstance rather than just its address, so one
            // object supplies both the target unit and the parameter values.
            LorlaTec.Interface.SendPack sendPack = SetSingleOverChargeParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(sendPack);
            LorlaTec.Interface.SendPack singleOverDisCharge = SetSingleOverDisChargeParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(singleOverDisCharge);
            LorlaTec.Interface.SendPack totalOverCharge = SetTotalOverChargeParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(totalOverCharge);
            LorlaTec.Interface.SendPack totalOverDisCharge = SetTotalOverDisChargeParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(totalOverDisCharge);
            LorlaTec.Interface.SendPack chargeOverCurrent = SetChargeOverCurrentParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(chargeOverCurrent);
            LorlaTec.Interface.SendPack disChargeOverCurrent1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            tkMgr.Transfer_Enqueue(disChargeOverCurrent1);
            LorlaTec.Interface.SendPack disChargeOverCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            tkMgr.Transfer_Enqueue(disChargeOverCurrent2);
            LorlaTec.Interface.SendPack fullAndAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            tkMgr.Transfer_Enqueue(fullAndAlarm);
            LorlaTec.Interface.SendPack batteryHighTemperature = SetBatteryHighTemperatureParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(batteryHighTemperature);
            LorlaTec.Interface.SendPack batteryLowTemperature = SetBatteryLowTemperatureParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(batteryLowTemperature);
            LorlaTec.Interface.SendPack shortCircuitDelay = SetShortCircuitDelayParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(shortCircuitDelay);
            LorlaTec.Interface.SendPack equalization = SetEqualizationParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(equalization);
            LorlaTec.Interface.SendPack singleHibernate = SetSingleHibernateParameter(BmsInstance);
            tkMgr.Transfer_Enqueue(singleHibernate);
            LorlaTec.Interface.SendPack mosfetHighTemperature = SetMOSFETHighTemperatureParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(mosfetHighTemperature);
            LorlaTec.Interface.SendPack ambientTemperature = SetAmbientTemperatureParameters(BmsInstance);
            tkMgr.Transfer_Enqueue(ambientTemperature);
        }
    }
}
