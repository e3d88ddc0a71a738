/*
 * Builds outgoing command frames for one BMS serial protocol and either queues them or hands them
 * back as SendPack objects. The bulk write and bulk read methods each build fifteen packets in a
 * fixed order and enqueue them on the TaskManager resolved from BootStrapper. The step numbers in
 * the inline comments match the "(n/15)" progress text that is started in ReadStatu. The
 * protocol-info and manufacturer methods return a single packet whose Command bytes come from
 * GenCommand, given a payload, an address and a command code. The communication anti-theft
 * settings are not stored on this class; they are read and written through GlobalMaster system
 * config entries.
 */
using System.Linq;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V13 : Abstract.RS232Protocal
    {
        #region 参数设置
        /// <summary>
        /// Each builder receives the whole BmsInstance, so the values written are whatever the
        /// instance holds when this runs. Packets are only queued here; nothing is sent or awaited,
        /// and the queue order is the order listed below.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Only the starting text "(0/15)" is set here. The localized word comes from the
            // "Writing" resource, and nothing in this method advances the counter.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            SendPack sendPack_SetSingleOverChargeParameters = SetSingleOverChargeParameters(BmsInstance);//单体过充(0/15)
            taskManager.Transfer_Enqueue(sendPack_SetSingleOverChargeParameters);

            SendPack sendPack_SetSingleOverDisChargeParameters = SetSingleOverDisChargeParameters(BmsInstance); //单体过放(1/15)
            taskManager.Transfer_Enqueue(sendPack_SetSingleOverDisChargeParameters);

            // In the write sequence, total over-charge is step 2 and total over-discharge is step
            // 3.
            SendPack sendPack_SetTotalOverChargeParameters = SetTotalOverChargeParameters(BmsInstance);////总压过充(2/15)
            taskManager.Transfer_Enqueue(sendPack_SetTotalOverChargeParameters);

            SendPack sendPack_SetTotalOverDisChargeParameters = SetTotalOverDisChargeParameters(BmsInstance);//总压过放(3/15)
            taskManager.Transfer_Enqueue(sendPack_SetTotalOverDisChargeParameters);


            SendPack sendPack_SetChargeOverCurrentParameters = SetChargeOverCurrentParameters(BmsInstance);//充电过流(4/15)
            taskManager.Transfer_Enqueue(sendPack_SetChargeOverCurrentParameters);

            SendPack sendPack_SetDisChargeOverCurrent1Parameters = SetDisChargeOverCurrent1Parameters(BmsInstance);//放电过流1(5/15)
            taskManager.Transfer_Enqueue(sendPack_SetDisChargeOverCurrent1Parameters);

            SendPack sendPack_SetDisChargeOverCurrent2Parameters = SetDisChargeOverCurrent2Parameters(BmsInstance);//放电过流2(6/15)
            taskManager.Transfer_Enqueue(sendPack_SetDisChargeOverCurrent2Parameters);


            // This single packet carries both the full-charge parameters and the battery alarm
            // settings, so it counts as one of the fifteen steps.
            SendPack sendPack_SetFullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance); //充满参数+电池报警(7/15)
            taskManager.Transfer_Enqueue(sendPack_SetFullParametersAndBatteryAlarm);

            SendPack sendPack_SetBatteryHighTemperatureParameters = SetBatteryHighTemperatureParameters(BmsInstance); //电池充放电过温(8/15)
            taskManager.Transfer_Enqueue(sendPack_SetBatteryHighTemperatureParameters);

            SendPack sendPack_SetBatteryLowTemperatureParameters = SetBatteryLowTemperatureParameters(BmsInstance);//电池充放电低温(9/15)
            taskManager.Transfer_Enqueue(sendPack_SetBatteryLowTemperatureParameters);


            SendPack sendPack_SetShortCircuitDelayParameters = SetShortCircuitDelayParameters(BmsInstance);//短路保护延时(10/15)
            taskManager.Transfer_Enqueue(sendPack_SetShortCircuitDelayParameters);

            SendPack sendPack_SetEqualizationParameters = SetEqualizationParameters(BmsInstance);//均衡条件(11/15)
            taskManager.Transfer_Enqueue(sendPack_SetEqualizationParameters);


            SendPack sendPack_SetSingleHibernateParameter = SetSingleHibernateParameter(BmsInstance);//单体休眠电压(12/15)
            taskManager.Transfer_Enqueue(sendPack_SetSingleHibernateParameter);

            SendPack sendPack_SetMOSFETHighTemperatureParameters = SetMOSFETHighTemperatureParameters(BmsInstance);//功率回路(13/15)
            taskManager.Transfer_Enqueue(sendPack_SetMOSFETHighTemperatureParameters);

            SendPack sendPack_SetAmbientTemperatureParameters = SetAmbientTemperatureParameters(BmsInstance);//环境温度(14/15)
            taskManager.Transfer_Enqueue(sendPack_SetAmbientTemperatureParameters);
        }

        #endregion

        #region 参数读取
        /// <summary>
        /// Read builders take only BmsInstance.Adr, so the instance's other values do not affect
        /// the read requests. As with the write path, the fifteen packets are enqueued in the order
        /// listed.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // This mirrors the write path but uses the "Reading" resource text, again starting at
            // "(0/15)".
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";


            SendPack sendPack_ReadSingleOverChargeParameters = ReadSingleOverChargeParameters(BmsInstance.Adr); //单体过充(0/15)
            taskManager.Transfer_Enqueue(sendPack_ReadSingleOverChargeParameters);

            SendPack sendPack_ReadSingleOverDisChargeParameters = ReadSingleOverDisChargeParameters(BmsInstance.Adr);//单体过放(1/15)
            taskManager.Transfer_Enqueue(sendPack_ReadSingleOverDisChargeParameters);

            // Here total over-discharge is step 2 and total over-charge is step 3, the reverse of
            // the write sequence.
            SendPack sendPack_ReadTotalOverDisChargeParameters = ReadTotalOverDisChargeParameters(BmsInstance.Adr);//总压过放(2/15)
            taskManager.Transfer_Enqueue(sendPack_ReadTotalOverDisChargeParameters);

            SendPack sendPack_ReadTotalOverChargeParameters = ReadTotalOverChargeParameters(BmsInstance.Adr);//总压过充(3/15) 
            taskManager.Transfer_Enqueue(sendPack_ReadTotalOverChargeParameters);


            SendPack sendPack_ReadChargeOverCurrentParameters = ReadChargeOverCurrentParameters(BmsInstance.Adr);//充电过流(4/15)
            taskManager.Transfer_Enqueue(sendPack_ReadChargeOverCurrentParameters);

            SendPack sendPack_ReadDisChargeOverCurrent1Parameters = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);//放电过流1(5/15)
            taskManager.Transfer_Enqueue(sendPack_ReadDisChargeOverCurrent1Parameters);

            SendPack sendPack_ReadDisChargeOverCurrent2Parameters = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);//放电过流2(6/15)
            taskManager.Transfer_Enqueue(sendPack_ReadDisChargeOverCurrent2Parameters);


            SendPack sendPack_ReadFullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);//充满参数+电池报警(7/15)
            taskManager.Transfer_Enqueue(sendPack_ReadFullParametersAndBatteryAlarm);

            SendPack sendPack_ReadBatteryHighTemperatureParameters = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);//电池充放电过温(8/15)
            taskManager.Transfer_Enqueue(sendPack_ReadBatteryHighTemperatureParameters);

            SendPack sendPack_ReadBatteryLowTemperatureParameters = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);//电池充放电低温(9/15)
            taskManager.Transfer_Enqueue(sendPack_ReadBatteryLowTemperatureParameters);


            SendPack sendPack_ReadShortCircuitDelayParameters = ReadShortCircuitDelayParameters(BmsInstance.Adr);//短路保护延时(10/15)
            taskManager.Transfer_Enqueue(sendPack_ReadShortCircuitDelayParameters);

            // Step 11, the equalization condition read, is built by GetEqualizationParameters
            // rather than a Read-prefixed builder.
            SendPack sendPack_GetEqualizationParameters = GetEqualizationParameters(BmsInstance.Adr);//均衡条件(11/15)
            taskManager.Transfer_Enqueue(sendPack_GetEqualizationParameters);


            SendPack sendPack_ReadSingleHibernateParameter = ReadSingleHibernateParameter(BmsInstance.Adr);//单体休眠电压(12/15)
            taskManager.Transfer_Enqueue(sendPack_ReadSingleHibernateParameter);

            SendPack sendPack_ReadMOSFETHighTemperatureParameters = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);//MOSFET高温(13/15)
            taskManager.Transfer_Enqueue(sendPack_ReadMOSFETHighTemperatureParameters);

            SendPack sendPack_ReadAmbientTemperatureParameters = ReadAmbientTemperatureParameters(BmsInstance.Adr);//环境温度(14/15)
            taskManager.Transfer_Enqueue(sendPack_ReadAmbientTemperatureParameters);
        }
        #endregion

        #region 协议信息
        /// <summary>
        /// Sends command code 0x00 with an empty payload. GenCommand frames the empty array
        /// together with the given address and the command code.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Produces the same frame as GetProtocolSerials for the given address. The language,
        /// protocolType, start and end arguments are not used to build it.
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
        #endregion

        #region CAN通信
        /// <summary>
        /// This protocol supplies no CAN software-version packet; a null is returned instead of a
        /// SendPack.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
        #endregion

        #region 核心技术协议指定
        /// <summary>
        /// Every get or set looks up the "CommlockThreshold" config entry again, so no value is
        /// cached on this class. The threshold is a double and is later packed into the 0xEE
        /// sub-command.
        /// </summary>
        private double CommunicationAntiTheftThreshold { get => GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue; set => GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue = value; }
        /// <summary>
        /// Both state properties use the entry's string value (SetStrValue), not the numeric
        /// SetValue used by the threshold.
        /// </summary>
        private string CommunicationAntiTheftEnableState { get => GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue; set => GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue = value; }
        private string CommunicationAntiTheftProtectedState { get => GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue; set => GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue = value; }

        #endregion

        #region 厂家自定义
        /// <summary>
        /// Builds a manufacturer command 0xFF frame whose payload begins with a sub-command byte
        /// taken from data. The cast goes through dynamic, so a boxed numeric type is converted at
        /// runtime. For example, data = 0x01 hits the default case, giving the payload [0x01],
        /// which is then framed with cmd 0xFF.
        /// </summary>
        public override object C_0xFFH(object data)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            byte[] command = new byte[1];
            // The switch selects on extcmd, but each case re-casts data for the first byte; both
            // yield the same byte value.
            byte extcmd = (byte)(dynamic)data;
            switch (extcmd)
            {
                case 0xEC:
                case 0xED:
                    command[0] = (byte)(dynamic)data;
                    // For 0xEC and 0xED, the RandomChar bytes are appended after the sub-command
                    // byte, making the payload 1 + RandomChar length bytes.
                    command = command.Concat(RandomChar).ToArray();
                    break;
                case 0xEE:
                    command[0] = (byte)(dynamic)data;
                    // For 0xEE, the threshold is read from system config at this moment and
                    // converted by GlobalMaster.Int2ByteArray. Those bytes follow the sub-command
                    // byte.
                    command = command.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray();
                    break;
                default:
                    command[0] = (byte)(dynamic)data;
                    break;
            }
            
            // The address comes from BmsInstance.Adr rather than a parameter, so this frame always
            // targets the current instance's address.
            byte[] bytes = GenCommand(command, BmsInstance.Adr, cmd);
            sendPack.Command = bytes;
            sendPack.Cmd = cmd;
            // The return type is object, so callers receive a SendPack they must cast themselves.
            return sendPack;
        }
        #endregion
    }
}
