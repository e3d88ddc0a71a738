/*
 * Builds and queues the request packets that write or read this protocol's BMS parameter blocks,
 * and builds the protocol-information requests. SetParamSetting and GetParamSetting each resolve
 * the TaskManager, set the BmsInstance.ReadStatu progress text to a localized label with a (0/15)
 * counter, then enqueue fifteen packets one after another. Write packets are built from the whole
 * BmsInstance, while read packets need only its Adr. The protocol-information methods frame an
 * empty payload with GenCommand and command byte 0x00.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 232 BPKX+V1.0协议
    /// </summary>
    public partial class TALREBEX_232_BP_KX_V10 : RS232Protocal
    {
        #region 参数设置
        /// <summary>
        /// Queues one write packet per parameter block, fifteen in all, which matches the (0/15)
        /// counter set first; each packet is enqueued as soon as it is built, so the queue order is
        /// the order of the calls below.
        /// </summary>
        public override void SetParamSetting()
        {
            var tm = BootStrapper.Resolve<TaskManager>();
            // The status text is reset before anything is queued, so the display starts at zero of
            // fifteen for this batch.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(0/15)"; ;

            var sendpack1 = SetSingleOverChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack1);

            var sendpack2 = SetSingleOverDisChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack2);

            var sendpack3 = SetTotalOverChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack3);

            var sendpack4 = SetTotalOverDisChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack4);

            var sendpack5 = SetChargeOverCurrentParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack5);

            var sendpack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack6);

            var sendpack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack7);

            var sendpack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            tm.Transfer_Enqueue(sendpack8);

            var sendpack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack9);

            var sendpack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack10);

            var sendpack11 = SetShortCircuitDelayParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack11);

            var sendpack12 = SetEqualizationParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack12);

            var sendpack13 = SetSingleHibernateParameter(BmsInstance);
            tm.Transfer_Enqueue(sendpack13);

            var sendpack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack14);

            var sendpack15 = SetAmbientTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sendpack15);
        }

        /// <summary>
        /// Queues fifteen read packets built only from the device address; the sendpackN variable
        /// numbers do not follow queue order.
        /// </summary>
        public override void GetParamSetting()
        {
            var tm = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(0/15)"; ;

            var sendpack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack1);

            var sendpack3 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack3);

            // Here total over-discharge is read before total over-charge, the reverse of the order
            // used in SetParamSetting.
            var sendpack4 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack4);

            var sendpack8 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack8);

            var sendpack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack5);

            var sendpack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack6);

            var sendpack10 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack10);

            var sendpack9 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack9);

            var sendpack14 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack14);

            var sendpack15 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack15);

            var sendpack2 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack2);

            // Equalization is the one block read through a Get-prefixed builder; it still takes
            // only the address, like the other reads.
            var sendpack11 = GetEqualizationParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack11);

            var sendpack16 = ReadSingleHibernateParameter(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack16);

            var sendpack12 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack12);

            var sendpack13 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack13);
        }
        #endregion

        #region 协议信息
        /// <summary>
        /// Builds a request with no payload and command byte 0x00; GenCommand wraps the empty array
        /// with the address and command byte into the framed bytes.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            // Cmd keeps the raw command byte next to the framed Command bytes on the same pack.
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// language, protocolType, start and end are not used, so the result is the same 0x00
        /// request with no payload that GetProtocolSerials builds for the same address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Returns null rather than a packet, so no software-version request is built for this
        /// protocol.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
        #endregion
    }
}
