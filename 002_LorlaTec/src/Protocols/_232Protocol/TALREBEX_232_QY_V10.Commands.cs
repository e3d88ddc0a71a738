/*
 * Builds RS-232 request packs for a battery pack and queues them for transfer. SetParamSetting and
 * GetParamSetting each resolve the TaskManager, reset the progress text on BmsInstance and enqueue
 * fifteen parameter-group packs in a fixed order. Write packs are built from the values on
 * BmsInstance, while read packs need only its address. The single-request builders pass a command
 * byte and payload through GenCommand and return a SendPack carrying the framed bytes in Command
 * and the command byte in Cmd. These methods only build and enqueue packs; none of them sends
 * anything or waits for a reply.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 蜂鸟PAC232协议 V1.0
    /// </summary>
    public partial class TALREBEX_232_QY_V10 : RS232Protocal
    {

        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            #region 
            // The manager is resolved on every call. Packs go into its transfer queue in the order
            // they are enqueued below, so the write requests keep this sequence.
            var taskMananger = BootStrapper.Resolve<TaskManager>();
            // The progress text starts at 0 of a total of 15, which matches the fifteen packs
            // enqueued below. This method never advances the count.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each write builder takes the whole BmsInstance. Its pack therefore holds the setting
            // values as they stand at the moment SetParamSetting runs, so changes made afterwards
            // are not carried in packs already queued.
            SendPack SingleOverChargeSend = SetSingleOverChargeParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(SingleOverChargeSend);

            SendPack SingleOverDisChargeSend = SetSingleOverDisChargeParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(SingleOverDisChargeSend);

            SendPack TotalOverChargeSend = SetTotalOverChargeParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(TotalOverChargeSend);

            SendPack TotalOverDisChargeSend = SetTotalOverDisChargeParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(TotalOverDisChargeSend);

            SendPack ChargeOverCurrentSend = SetChargeOverCurrentParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(ChargeOverCurrentSend);

            SendPack DisChargeOverCurrent1Send = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskMananger.Transfer_Enqueue(DisChargeOverCurrent1Send);

            SendPack DisChargeOverCurrent2Send = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskMananger.Transfer_Enqueue(DisChargeOverCurrent2Send);

            // The full-charge parameters and the battery alarm share one pack, so the fifteen
            // packs cover more than fifteen settings.
            SendPack BatteryAlarmSend = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskMananger.Transfer_Enqueue(BatteryAlarmSend);

            SendPack BatteryHighTemperatureSend = SetBatteryHighTemperatureParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(BatteryHighTemperatureSend);

            SendPack BatteryLowTemperatureSend = SetBatteryLowTemperatureParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(BatteryLowTemperatureSend);

            SendPack ShortCircuitDelaySend = SetShortCircuitDelayParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(ShortCircuitDelaySend);

            SendPack EqualizationSend = SetEqualizationParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(EqualizationSend);

            SendPack SingleHibernateParameterSend = SetSingleHibernateParameter(BmsInstance);
            taskMananger.Transfer_Enqueue(SingleHibernateParameterSend);

            SendPack MOSFETHighTemperatureSend = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(MOSFETHighTemperatureSend);

            SendPack AmbientHighTemperatureSend = SetAmbientTemperatureParameters(BmsInstance);
            taskMananger.Transfer_Enqueue(AmbientHighTemperatureSend);
            #endregion
        }

        /// <summary>
        /// 读取参数
        /// </summary>
        public override void GetParamSetting()
        {
            #region 
            var taskMananger = BootStrapper.Resolve<TaskManager>();
            // The reading path uses the same 0-of-15 progress format as the writing path, keyed to
            // the "Reading" resource.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            // Read builders need only the pack address, because the values come back from the
            // device rather than from BmsInstance.
            SendPack SingleOverChargeSend = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(SingleOverChargeSend);

            SendPack SingleOverDisChargeSend = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(SingleOverDisChargeSend);

            // Here total over-discharge is enqueued before total over-charge, the reverse of the
            // order in SetParamSetting. Both paths still queue the same fifteen groups.
            SendPack TotalOverDisChargeSend = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(TotalOverDisChargeSend);

            SendPack TotalOverChargeSend = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(TotalOverChargeSend);

            SendPack ChargeOverCurrentSend = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(ChargeOverCurrentSend);

            SendPack DisChargeOverCurrent1Send = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(DisChargeOverCurrent1Send);

            SendPack DisChargeOverCurrent2Send = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(DisChargeOverCurrent2Send);

            SendPack BatteryAlarmSend = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(BatteryAlarmSend);

            SendPack BatteryHighTemperatureSend = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(BatteryHighTemperatureSend);

            SendPack BatteryLowTemperatureSend = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(BatteryLowTemperatureSend);

            SendPack ShortCircuitDelaySend = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(ShortCircuitDelaySend);

            // This builder is named Get rather than Read, but it is called the same way, with the
            // address only.
            SendPack EqualizationSend = GetEqualizationParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(EqualizationSend);

            SendPack SingleHibernateParameterSend = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(SingleHibernateParameterSend);

            SendPack MOSFETHighTemperatureSend = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(MOSFETHighTemperatureSend);

            SendPack AmbientHighTemperatureSend = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskMananger.Transfer_Enqueue(AmbientHighTemperatureSend);
            #endregion
        }
        /// <summary>
        /// 获取协议序列号
        /// </summary>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack PackSend = new SendPack();
            #region 
            // Command 0x60 is sent with an empty payload, so the frame carries only the address
            // and command that GenCommand wraps.
            byte cmd = 0x60;
            var Data = GenCommand(new byte[0], adr, cmd);
            PackSend.Command = Data;
            PackSend.Cmd = (byte)cmd;
            #endregion
            return PackSend;
        }
        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // If protocolType is neither CAN nor _485, or num is zero or less, both branches are
            // skipped. The returned pack then has neither Command nor Cmd set.
            SendPack PackSend = new SendPack();
            #region 
            byte cmd = 0x61;
            // Builds a protocol-name request for a slice of the pack's protocol list. The payload
            // is a three-byte header followed by one serial byte per entry. For example, with
            // start 4 and num 3, entries 4, 5 and 6 are sent in a six-byte payload. If fewer
            // entries remain after Skip(start), num is cut to those taken.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                var List = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = List.Count;
                var Data = new byte[num + 3];
                // The language byte is 0 for ZH_CN and 1 for every other language.
                Data[0] = (language == LanguageTypeEnum.ZH_CN) ? (byte)0 : (byte)1;
                // The second header byte names the list being sent: 0 for the CAN list here, and 1
                // for the RS485 list in the branch below.
                Data[1] = (byte)0;
                // This count is the number actually taken. If start is at or past the end of the
                // list, num becomes 0 and the payload is just the three header bytes with a count
                // of zero.
                Data[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    Data[i + 3] = List[i].ProtocolSerial;
                }
                var Pdata = GenCommand(Data, adr, cmd);
                PackSend.Command = Pdata;
                PackSend.Cmd = (byte)cmd;
                // PackCommand keeps the unframed payload alongside the framed Command, so the
                // header and serials stay available without parsing the frame.
                PackSend.PackCommand = Data;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                // This branch mirrors the CAN branch but reads RS485ProtocolList, so start and num
                // index into that list instead.
                var List = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = List.Count;
                var Data = new byte[num + 3];
                Data[0] = (language == LanguageTypeEnum.ZH_CN) ? (byte)0 : (byte)1;
                Data[1] = (byte)1;
                Data[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    Data[i + 3] = List[i].ProtocolSerial;
                }
                var Pdata = GenCommand(Data, adr, cmd);
                PackSend.Command = Pdata;
                PackSend.Cmd = (byte)cmd;
                PackSend.PackCommand = Data;
            }
            #endregion
            return PackSend;
        }
        /// <summary>
        /// 获取蜂鸟PAC232_V10软件版本信息 --- 
        /// </summary>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack PackSend = new SendPack();
            #region 
            // Command 0xC6 also goes out with an empty payload.
            byte cmd = 0xC6;
            var Data = GenCommand(new byte[0], adr, cmd);
            PackSend.Command = Data;
            PackSend.Cmd = (byte)cmd;
            // Of the builders in this file, only this one sets IsPolling; the others leave it at
            // its default.
            PackSend.IsPolling = true;
            #endregion
            return PackSend;
        }
    }
}
