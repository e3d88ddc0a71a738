/*
 * Builds and queues the serial commands that write and read the charge, current, temperature and
 * related parameter settings, and builds a few single-request frames. The write and read entry
 * points each build fifteen request packs and hand them to the TaskManager resolved from
 * BootStrapper, while setting a localized progress text. The write packs are built from the shared
 * BmsInstance, and the read packs use only its address. The other three methods each return one
 * SendPack, framed by GenCommand from an empty payload, the device address and a one-byte command
 * code.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_DC_V10 : RS232Protocal
    {
        /// <summary>
        /// Each Set helper receives the whole BmsInstance, so the values written are whatever that
        /// object holds when this method runs. Each pack is queued as soon as it is built.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager manager = BootStrapper.Resolve<TaskManager>();
            // The progress text starts at zero of fifteen. Fifteen matches the number of
            // Transfer_Enqueue calls below, so adding or removing a step means changing this
            // denominator too.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            var setCV = SetSingleOverChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(setCV);
            var setCVL = SetSingleOverDisChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(setCVL);
            var setTCV = SetTotalOverChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(setTCV);
            var setTCV1 = SetTotalOverDisChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(setTCV1);
            var setCOC = SetChargeOverCurrentParameters(BmsInstance);
            manager.Transfer_Enqueue(setCOC);
            var setCOCD1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            manager.Transfer_Enqueue(setCOCD1);
            var setCOCD2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            manager.Transfer_Enqueue(setCOCD2);
            var setFull = SetFullParametersAndBatteryAlarm(BmsInstance);
            manager.Transfer_Enqueue(setFull);
            var setBTO = SetBatteryHighTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(setBTO);
            var setBTT = SetBatteryLowTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(setBTT);
            var setShortCircuitDelay = SetShortCircuitDelayParameters(BmsInstance);
            manager.Transfer_Enqueue(setShortCircuitDelay);
            var setStep = SetEqualizationParameters(BmsInstance);
            manager.Transfer_Enqueue(setStep);
            var setHibernate = SetSingleHibernateParameter(BmsInstance);
            manager.Transfer_Enqueue(setHibernate);
            var setMTT = SetMOSFETHighTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(setMTT);
            var setETT = SetAmbientTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(setETT);
        }
        /// <summary>
        /// Read requests need only the device address. The decoded values are not handled here.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager manager = BootStrapper.Resolve<TaskManager>();
            // The same zero-of-fifteen progress text as the write path, with the reading resource
            // key. The count again matches the fifteen enqueued requests.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var getCV = ReadSingleOverChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getCV);
            var getCVL = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getCVL);
            // Total over-discharge is requested before total over-charge here, which is the
            // reverse of the write order in SetParamSetting.
            var getTCVL = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getTCVL);
            var getTCV = ReadTotalOverChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getTCV);
            var getCOC = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getCOC);
            var getCOCD1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getCOCD1);
            var getCOCD2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getCOCD2);
            var getFull = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            manager.Transfer_Enqueue(getFull);
            var getBTO = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getBTO);
            var getBTT = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getBTT);
            var getshort = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getshort);
            var getStep = GetEqualizationParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getStep);
            var getHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            manager.Transfer_Enqueue(getHibernate);
            var getMTT = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getMTT);
            var getETT = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(getETT);
        }
        /// <summary>
        /// Builds a frame with command code 0x00 and no data bytes. Unlike the version request
        /// below, IsPolling is left unset.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var sendPack = new SendPack();
            byte cmd = 0X00;

            // An empty byte array gives GenCommand no data section, so the frame is built from the
            // address and the command code alone.
            var cmdData = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = cmdData;
            // Cmd keeps the raw command code beside the framed bytes in Command.
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        /// Only adr reaches the frame. The result is the same 0x00, empty-payload pack as
        /// GetProtocolSerials, whatever language, protocol type or start and end range is passed.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {

            var sendPack = new SendPack();
            byte cmd = 0X00;

            var cmdData = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = cmdData;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            var sendPack = new SendPack();
            byte cmd = 0XC6;

            var cmdData = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = cmdData;
            sendPack.Cmd = cmd;
            // This is the only pack in this file flagged as polling.
            sendPack.IsPolling = true;
            return sendPack;
        }
    }

}
