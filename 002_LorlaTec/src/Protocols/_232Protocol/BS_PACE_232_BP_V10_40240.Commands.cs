/*
 * Queues the parameter write and read requests for one battery management unit on this serial
 * protocol. SetParamSetting builds fifteen packets from the current BmsInstance, one per parameter
 * group, and appends each to the shared TaskManager. GetParamSetting does the same with fifteen
 * read requests that need only the unit address. Both methods first reset BmsInstance.ReadStatu to
 * a progress text ending in "(0/15)". The protocol serial and name queries both return a packet
 * built from an empty payload with Cmd 0, and the CAN version query returns null.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using log4net;
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    ///     BS_PACE_232_BP_V10_40240
    /// </summary>
    public partial class BS_PACE_232_BP_V10_40240 : RS232Protocal
    {
        #region Set

        /// <summary>
        ///     设置参数的原始数据
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager comes from the BootStrapper container, so every packet below joins
            // the same queue in the order it is enqueued.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" suffix is fixed text matching the fifteen packets enqueued below;
            // adding or removing a packet leaves this count out of step.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each Set builder takes the whole BmsInstance and reads the fields it needs from it,
            // so the instance must hold the values to write before this method is called.
            var sendPack = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack);

            var sendPack2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack2);

            var sendPack3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack3);

            var sendPack4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack4);

            var sendPack5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack5);

            var sendPack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack6);

            var sendPack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack7);

            var sendPack9 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack9);

            var sendPack10 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack10);

            var sendPack11 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack11);

            var sendPack12 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack12);

            // Packet variable names skip 8 and 15, but the method still enqueues exactly fifteen
            // packets.
            var sendPack13 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack13);

            var sendPack14 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack14);

            var sendPack16 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack16);

            var sendPack17 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack17);
        }

        #endregion

        #region Get

        /// <summary>
        ///     获取参数
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Same fixed "(0/15)" progress text as the write path, matching the fifteen read
            // requests below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            // Read requests take only the unit address, because the payload asks for values and
            // carries none.
            var sendPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack);

            var sendPack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack2);

            // Total over-discharge is queued before total over-charge here, the reverse of their
            // order in SetParamSetting.
            var sendPack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack3);

            var sendPack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack4);

            var sendPack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack5);

            var sendPack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack6);

            var sendPack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack7);

            var sendPack9 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack9);

            var sendPack10 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack10);

            var sendPack11 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack11);

            var sendPack12 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack12);

            // This one builder is named Get rather than Read, but it is enqueued in the same way
            // as the others.
            var sendPack13 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack13);

            var sendPack14 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack14);

            var sendPack16 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack16);

            var sendPack17 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack17);
        }

        #region 获取协议序列号

        /// <summary>
        ///     获取协议序列号
        /// </summary>
        /// <returns>协议序列号，用于判断匹配</returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // GenCommand gets an empty payload, the unit address and 0, and Cmd is also set to 0,
            // so the request carries no data beyond the address.
            var sendPack = new SendPack
            {
                Command = GenCommand(new byte[] { }, adr, 0),
                Cmd = 0
            };
            return sendPack;
        }

        #endregion

        #region 获取协议名字

        /// <summary>
        ///     获取协议名字
        /// </summary>
        /// <returns>协议名字</returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr,
            int start, int end)
        {
            // The language, protocolType, start and end arguments are not used, so this returns
            // the same packet as GetProtocolSerials for the same address.
            var sendPack = new SendPack
            {
                Command = GenCommand(new byte[] { }, adr, 0),
                Cmd = 0
            };
            return sendPack;
        }

        #endregion

        #endregion


        #region CAN

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Returns null instead of a packet, so any caller must check for null before enqueuing
            // the result.
            return null;
        }

        #endregion
    }
}
