/*
 * Queues parameter writes and reads for this RS485 BMS protocol onto the shared TaskManager, and
 * builds its handshake packets. SetParamSetting turns the current BmsInstance settings into
 * fifteen SendPack write frames, and GetParamSetting builds fifteen read frames addressed by
 * BmsInstance.Adr. Both only enqueue, so sending and reply handling happen wherever the
 * TaskManager transfer queue is processed. The serial and name requests both send command code 0
 * with an empty payload through GenCommand, and the version request produces no packet.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class OT004_SK_485_HS004_V10 : RS485Protocal
    {
        /// <summary>
        /// Each builder reads its values from BmsInstance when this method runs, so settings
        /// changed afterwards are not in the queued frames. The frames are queued in the order of
        /// the calls below.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();

            // The status text starts at 0 of 15, matching the fifteen packets enqueued below.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack s1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s1);

            SendPack s2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s2);

            SendPack s3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s3);

            SendPack s4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s4);

            SendPack s5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s5);

            SendPack s6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(s6);

            SendPack s7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(s7);

            SendPack s8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(s8);

            SendPack s9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s9);

            SendPack s10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s10);

            SendPack s11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s11);

            SendPack s12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s12);

            SendPack s13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(s13);

            SendPack s14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s14);

            SendPack s15= SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s15);
            return;
        }

        /// <summary>
        /// Read requests take only the device address, not any setting values. The order follows
        /// SetParamSetting, except that total over-discharge (s3) is queued before total
        /// over-charge (s4).
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack s1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s1);

            SendPack s2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s2);

            SendPack s3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s3);

            SendPack s4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s4);

            SendPack s5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s5);

            SendPack s6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s6);

            SendPack s7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s7);

            SendPack s8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s8);

            SendPack s9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s9);

            SendPack s10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s10);

            SendPack s11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s11);

            SendPack s12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s12);

            SendPack s13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s13);

            SendPack s14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s14);


            SendPack s15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s15);
            return;
        }

        /// <summary>
        /// Command byte 0 goes both into the frame through GenCommand and into sendPack.Cmd, so the
        /// two always agree. The payload is an empty array.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte nowcmd = 0;
            var command = GenCommand(new byte[] { }, adr, nowcmd);
            sendPack.Command = command;
            sendPack.Cmd = nowcmd;
            return sendPack;
        }

        /// <summary>
        /// The language, protocolType, start and end arguments are not used. For the same address,
        /// the result is the same frame that GetProtocolSerials builds.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendPack = new SendPack();
            byte nowcmd = 0;
            var command = GenCommand(new byte[] { }, adr, nowcmd);
            sendPack.Command = command;
            sendPack.Cmd = nowcmd;
            return sendPack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // This returns null instead of a packet, so any caller that enqueues the result or
            // reads its fields needs a null check first.
            return null;
        }
    }
}
