/*
 * Builds the command packs this RS232 protocol sends to a device, and for parameter reads and
 * writes it also queues them on the TaskManager resolved from BootStrapper. SetParamSetting and
 * GetParamSetting each put a status text with a "(0/15)" counter on BMSInstance and enqueue
 * fifteen packs in a fixed order, one per parameter group. Write helpers receive the whole
 * BMSInstance, while read helpers receive only its address. The other methods return a single
 * SendPack without queuing it: each passes a payload, the address and a function code to
 * GenCommand, then stores the framed bytes in Command and the code in Cmd.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;
using static LorlaTec.Model.ResourceManager;

namespace LorlaTec.Protocals._232Protocal
{
    /// <summary>
    ///  防爆
    /// </summary>
    public partial class YW_PACE_232_BP_V1 : RS232Protocal
    {
        #region 0x93


        /// <summary>
        /// 设置参数信息
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved on every call, and the packs below are enqueued in the
            // order written. The "(0/15)" in the status text matches the fifteen enqueues, so
            // adding or removing one leaves the text out of step.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            //主界面提示:将一起发送下去
            BMSInstance.ReadStatu = Current.GetStringResourceByKey("Writing") + "(0/15)"; ;

            var packOverVoltageAlarm = SetSingleOverChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packOverVoltageAlarm);

            var packOverDischargeAlarm = SetSingleOverDisChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packOverDischargeAlarm);

            var packGroupVoltageHighAlarm = SetTotalOverChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packGroupVoltageHighAlarm);

            var packOverloadAlarm = SetTotalOverDisChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packOverloadAlarm);

            var packChargeOvercurrentAlarm = SetChargeOverCurrentParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packChargeOvercurrentAlarm);

            var packDischargeOvercurrentAlarm1 = SetDisChargeOverCurrent1Parameters(BMSInstance);
            taskManager.Transfer_Enqueue(packDischargeOvercurrentAlarm1);

            var packDischargeOvercurrentAlarm2 = SetDisChargeOverCurrent2Parameters(BMSInstance);
            taskManager.Transfer_Enqueue(packDischargeOvercurrentAlarm2);

            var packFullElectricity = SetFullParametersAndBatteryAlarm(BMSInstance);
            taskManager.Transfer_Enqueue(packFullElectricity);

            var packHightcellTemperature = SetBatteryHighTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packHightcellTemperature);

            var packLowerCellTemperature = SetBatteryLowTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packLowerCellTemperature);

            var shortCircuitAlrmDelayTime = SetShortCircuitDelayParameters(BMSInstance);
            taskManager.Transfer_Enqueue(shortCircuitAlrmDelayTime);

            var packBalanceVoltage = SetEqualizationParameters(BMSInstance);
            taskManager.Transfer_Enqueue(packBalanceVoltage);

            var SingleHibernateParameter = SetSingleHibernateParameter(BMSInstance);
            taskManager.Transfer_Enqueue(SingleHibernateParameter);

            var MOSFETHightTemperature = SetMOSFETHighTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(MOSFETHightTemperature);

            var AmbientTemperature = SetAmbientTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(AmbientTemperature);
        }

        #endregion

        #region 0x94


        /// <summary>
        /// 读取电池参数信息
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The reads also total fifteen, matching the "(0/15)" here. Unlike the writes, each
            // read helper receives only BMSInstance.Adr.
            BMSInstance.ReadStatu = Current.GetStringResourceByKey("Reading") + "(0/15)";
            var packInfo1 = ReadSingleOverChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo1);

            var packInfo3 = ReadSingleOverDisChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo3);

            // Total over-discharge is read before total over-charge, the reverse of the write
            // order in SetParamSetting.
            var packInfo4 = ReadTotalOverDisChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo4);

            var packInfo5 = ReadTotalOverChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo5);

            var packInfo7 = ReadChargeOverCurrentParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo7);

            var packInfo9 = ReadDisChargeOverCurrent1Parameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo9);


            var packInfo10 = ReadDisChargeOverCurrent2Parameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo10);

            var packInfo12 = ReadFullParametersAndBatteryAlarm(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo12);

            var packInfo14 = ReadBatteryHighTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo14);

            var packInfo15 = ReadBatteryLowTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo15);

            var packInfo17 = ReadShortCircuitDelayParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo17);

            var packInfo18 = GetEqualizationParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo18);

            var packInfo19 = ReadSingleHibernateParameter(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo19);

            var packInfo20 = ReadMOSFETHighTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo20);

            var packInfo21 = ReadAmbientTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(packInfo21);
        }



        #endregion
        #region 0x60


        /// <summary>
        /// Uses function code 0x60 with an empty payload, so the frame holds only what GenCommand
        /// adds around the address and code. PackCommand is left unassigned.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var sendPack = new SendPack();
            byte func = 0x60;

            var lenth_byte = GenCommand(new byte[0], adr, func);
            sendPack.Command = lenth_byte;
            sendPack.Cmd = func;
            return sendPack;
        }




        /// <summary>
        /// Function code 0x61 requests protocol names by serial for one slice of a protocol list.
        /// The payload is a language byte (0x00 for ZH_CN, 0x01 otherwise), a list byte (0x00 for
        /// CAN, 0x01 for RS485), the item count, then one ProtocolSerial per item. Any other
        /// protocol type, or a num of zero or less, returns a SendPack with nothing assigned.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();
            byte func = 0x61;
            // num is checked before the slice is taken. A start past the end of the list therefore
            // still produces a pack whose count byte is 0 and whose payload is three bytes long.
            if (protocolType == ProtocolTypeEnum.CANProtocal && num > 0)
            {
                List<ProtocolItem> sites = new List<ProtocolItem>();
                // Take can return fewer than num items near the end of the list; num is then cut
                // to that count.
                sites = BMSInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = sites.Count;
                // Example: CANProtocolList has 5 items, start is 3 and num is 4. Take yields items
                // 3 and 4, so num becomes 2, and the payload is 5 bytes: the language byte, 0x00,
                // 0x02, then the two serials.
                var tempBytes = new byte[num + 3];
                tempBytes[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0x00 : (byte)0x01;
                tempBytes[1] = (byte)0x00;
                tempBytes[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    tempBytes[i + 3] = sites[i].ProtocolSerial;
                }
                var lenth_byte = GenCommand(tempBytes, adr, func);
                sendPack.Command = lenth_byte;
                sendPack.Cmd = func;
                // Unlike the other commands here, this one also keeps the bare payload in
                // PackCommand alongside the framed Command.
                sendPack.PackCommand = tempBytes;
                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> sites = new List<ProtocolItem>();
                // The same applies here: num is cut to the items taken from RS485ProtocolList.
                sites = BMSInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = sites.Count;
                var tempBytes = new byte[num + 3];
                tempBytes[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0x00 : (byte)0x01;
                // 0x01 marks the RS485 list where the CAN branch writes 0x00. The rest of the
                // payload layout is the same.
                tempBytes[1] = (byte)0x01;
                tempBytes[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    tempBytes[i + 3] = sites[i].ProtocolSerial;
                }
                var lenth_byte = GenCommand(tempBytes, adr, func);
                sendPack.Command = lenth_byte;
                sendPack.Cmd = func;
                sendPack.PackCommand = tempBytes;
                return sendPack;
            }
            else
            {
                // Command, Cmd and PackCommand are all left unassigned on this path.
                return sendPack;
            }
        }






        #endregion

        #region 0xC6
        /// <summary>
        /// Uses function code 0xC6 with an empty payload, and it is the only method here that sets
        /// IsPolling.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {

            SendPack packInfo = new SendPack();
            byte func = 0xC6;

            var lenth_byte = GenCommand(new byte[0], adr, func);
            packInfo.Command = lenth_byte;
            packInfo.Cmd = func;
            packInfo.IsPolling = true;
            return packInfo;
        }

        #endregion
    }



}
