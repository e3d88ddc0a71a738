/*
 * Builds and queues the command packets that write or read a battery management board's protection
 * settings over an RS-232 protocol. SetParamSetting and GetParamSetting work the same way. Each
 * resolves the shared TaskManager and sets a progress label on BmsInstance. Each then creates
 * fifteen SendPack objects through per-setting builder methods and passes them to Transfer_Enqueue
 * one by one, in a fixed sequence. The serial-number and board-name requests both produce the same
 * empty-payload frame with function code 0x00 through GenCommand. The version request produces no
 * packet at all.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using ResourceManager = LorlaTec.Model.ResourceManager;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V10_50120 : RS232Protocal
    {


        #region 参数设置

        /// <summary>
        /// 参数设置
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is taken from the container on every call rather than held in a
            // field, so all packets from this method go to whatever instance the container
            // resolves at that moment.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The label is the localized "Writing" text followed by "(0/15)". The 15 is the number
            // of packets enqueued below and the 0 is the starting count, so adding or removing a
            // builder call here means changing this total too.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each write builder receives the whole BmsInstance, so the values sent come from its
            // current settings at the time this method runs. Each packet is built and then queued
            // straight away, in the order written.
            SendPack sendPackSetSingleOverChargeParameters = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetSingleOverChargeParameters);
            SendPack sendPackSetSingleOverDisChargeParameters = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetSingleOverDisChargeParameters);
            SendPack sendPackSetTotalOverChargeParameters = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetTotalOverChargeParameters);
            SendPack sendPackSetTotalDisOverChargeParameters = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetTotalDisOverChargeParameters);
            SendPack sendPackSetChargeOverCurrentParameters = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetChargeOverCurrentParameters);
            SendPack sendPackSetDisChargeOverCurrent1Parameters = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetDisChargeOverCurrent1Parameters);
            SendPack sendPackSetDisChargeOverCurrent2Parameters = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetDisChargeOverCurrent2Parameters);
            SendPack sendPackSetFullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetFullParametersAndBatteryAlarm);
            SendPack sendPackSetBatteryHighTemperatureParameters = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetBatteryHighTemperatureParameters);
            SendPack sendPackSetBatteryLowTemperatureParameters = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetBatteryLowTemperatureParameters);
            SendPack sendPackSetShortCircuitDelayParameters = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetShortCircuitDelayParameters);

            // These last four packets (equalization, single-cell hibernate, MOSFET high
            // temperature, ambient temperature) bring the total to fifteen, matching the counter
            // above.
            SendPack sendPackSetEqualizationParameters = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetEqualizationParameters);
            SendPack sendPackSetSingleHibernateParameter = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetSingleHibernateParameter);
            SendPack sendPackSetMOSFETHighTemperatureParameters = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetMOSFETHighTemperatureParameters);
            SendPack sendPackSetAmbientTemperatureParameters = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPackSetAmbientTemperatureParameters);
        }
        #endregion
        #region 参数获取
        /// <summary>
        /// 参数获取
        /// </summary>
        public override void GetParamSetting()
        {
            // Same pattern as SetParamSetting, but the read builders need only the board address,
            // not the settings.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The label is the localized "Reading" text plus "(0/15)". There are fifteen read
            // packets below, one for each write packet in SetParamSetting.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            SendPack sendPackReadSingleOverChargeParameters = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadSingleOverChargeParameters);
            SendPack sendPackReadSingleOverDisChargeParameters = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadSingleOverDisChargeParameters);
            // In this sequence the total over-discharge packet comes before the total over-charge
            // packet, the reverse of the write sequence. Anything that relies on the order of
            // replies must follow this order, not the write order.
            SendPack sendPackReadTotalOverDisChargeParameters = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadTotalOverDisChargeParameters);
            SendPack sendPackReadTotalOverChargeParameters = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadTotalOverChargeParameters);
            SendPack sendPackReadChargeOverCurrentParameters = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadChargeOverCurrentParameters);
            SendPack sendPackReadDisChargeOverCurrent1Parameters = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadDisChargeOverCurrent1Parameters);
            SendPack sendPackReadDisChargeOverCurrent2Parameters = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadDisChargeOverCurrent2Parameters);
            SendPack sendPackReadFullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadFullParametersAndBatteryAlarm);
            SendPack sendPackReadBatteryHighTemperatureParameters = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadBatteryHighTemperatureParameters);
            SendPack sendPackReadBatteryLowTemperatureParameters = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadBatteryLowTemperatureParameters);
            SendPack sendPackReadShortCircuitDelayParameters = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadShortCircuitDelayParameters);

            // Equalization values are requested through GetEqualizationParameters, while the other
            // fourteen packets use Read-prefixed builders. All fifteen take only BmsInstance.Adr.
            SendPack sendPackGetEqualizationParameters = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackGetEqualizationParameters);
            SendPack sendPackReadSingleHibernateParameter = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadSingleHibernateParameter);
            SendPack sendPackReadMOSFETHighTemperatureParameters = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadMOSFETHighTemperatureParameters);
            SendPack sendPackReadAmbientTemperatureParameters = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPackReadAmbientTemperatureParameters);
        }
        #endregion
        #region 获取板子序列号，GetProtocolSerials
        /// <summary>
        /// 获取板子序列号
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // A fresh SendPack is created per call, so the returned object is not shared with
            // earlier requests.
            SendPack sendPack = new SendPack();
            //功能码
            byte cmd = 0x00;
            // GenCommand receives an empty payload array, the board address and the function code,
            // so the frame carries no data bytes. The pack stores both the full frame in Command
            // and the bare code in Cmd.
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion

        /// <summary>
        /// 获取BMS板名称
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            // The language, protocol type and start/end arguments play no part in the result. For
            // the same address, the packet is byte-for-byte the same as the one GetProtocolSerials
            // builds.
            SendPack sendPack = new SendPack();
            //功能码
            byte cmd = 0x00;
            // Function code 0x00 with an empty payload, the same frame as the serial-number
            // request.
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        #region 获取版本信息
        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // No version request exists for this protocol here. The method returns null instead of
            // a SendPack, so a caller gets nothing to enqueue.
            return null;
        }
        #endregion
    }
}
