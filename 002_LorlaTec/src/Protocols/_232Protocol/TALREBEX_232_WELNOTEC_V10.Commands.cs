/*
 * Builds command packs for one battery management unit over an RS232 protocol variant and either
 * queues them or hands them back to the caller. SetParamSetting and GetParamSetting each queue
 * fifteen packs on a TaskManager resolved from BootStrapper: the write packs are built from the
 * whole BmsInstance, the read packs only from its address. The remaining methods frame a single
 * pack with GenCommand and return it without queuing. In every pack Command holds the framed bytes
 * and Cmd holds the command byte passed to GenCommand.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_WELNOTEC_V10 : RS232Protocal
    {
        public override void SetParamSetting()
        {
            // Nothing is sent from this method; each pack is only handed to Transfer_Enqueue, in
            // the order written below.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            #region 参数写入
            // The status text is set before any pack is queued, so its counter starts at 0 of 15,
            // matching the fifteen packs queued below (the sendPack numbering skips 5).
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each Set builder receives the whole BmsInstance, so parameter values are taken from
            // it at the moment the pack is built, not when it is transferred.
            SendPack sendPack1 = this.SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack1);

            SendPack sendPack2 = this.SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack2);

            SendPack sendPack3 = this.SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack3);

            SendPack sendPack4 = this.SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack4);

            SendPack sendPack6 = this.SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack6);

            SendPack sendPack7 = this.SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack7);

            SendPack sendPack8 = this.SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack8);

            SendPack sendPack9 = this.SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack9);

            SendPack sendPack10 = this.SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack10);

            SendPack sendPack11 = this.SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack11);

            SendPack sendPack12 = this.SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack12);

            SendPack sendPack13 = this.SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack13);

            SendPack sendPack14 = this.SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack14);

            SendPack sendPack15 = this.SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack15);

            SendPack sendPack16 = this.SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack16);
            #endregion
        }

        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            #region 参数读取
            // Like the write batch, the counter starts at 0 of 15 for the fifteen read packs
            // queued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            // Read builders need only the unit address, as the values come back in the replies.
            SendPack sendPack1 = this.ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack1);

            SendPack sendPack2 = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack2);

            // Total over-discharge is queued before total over-charge here, which is the reverse
            // of their order in SetParamSetting.
            SendPack sendPack3 = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack3);

            SendPack sendPack4 = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack4);

            SendPack sendPack6 = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack6);

            SendPack sendPack7 = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack7);

            SendPack sendPack8 = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack8);

            SendPack sendPack9 = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack9);

            SendPack sendPack10 = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack10);

            SendPack sendPack11 = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack11);

            SendPack sendPack12 = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack12);

            SendPack sendPack13 = this.GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack13);

            SendPack sendPack14 = this.ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack14);

            SendPack sendPack15 = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack15);

            SendPack sendPack16 = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack16);
            #endregion          
        }

        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            // Command 0x60 carries an empty payload, so the frame holds only the address and
            // command from GenCommand.
            byte commandType = 0x60;
            byte[] command = GenCommand(new byte[] { }, adr, commandType);
            sendPack.Command = command;
            sendPack.Cmd = commandType;
            return sendPack;
        }
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();
            // Command 0x61 requests names for a page of protocol serials taken from the CAN or
            // RS485 list.
            byte commandType = 0x61;

            // num is cut to the items left after Skip. num must also fit in one byte, because
            // the count field is cast to byte.
            if (protocolType == ProtocolTypeEnum._CAN && num > 0)
            {
                List<ProtocolItem> canProtocolItems = new List<ProtocolItem>();
                // Skip and Take clamp the page to the list; with 10 items, start 8 and num 5 this
                // yields 2 items, so num becomes 2 and data is 5 bytes long. A start past the end
                // gives a 3-byte payload with count 0 that is still framed and returned.
                canProtocolItems = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = canProtocolItems.Count;
                byte[] data = new byte[num + 3];
                // Byte 0 is the language flag: 0x00 for ZH_CN and 0x01 for any other language.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0x00 : 0x01);
                // Byte 1 selects the list, 0x00 here for CAN and 0x01 in the RS485 branch; byte 2
                // is the item count, followed by one serial byte per item.
                data[1] = 0x00;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = canProtocolItems[i].ProtocolSerial;
                }
                var canPackDatas = GenCommand(data, adr, commandType);
                sendPack.Command = canPackDatas;
                sendPack.Cmd = commandType;
                // PackCommand keeps the unframed payload next to the framed Command.
                sendPack.PackCommand = data;
                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> rs485ProtocolItems = new List<ProtocolItem>();
                rs485ProtocolItems = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = rs485ProtocolItems.Count;
                byte[] data = new byte[num + 3];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0x00 : 0x01);
                // Same payload layout as the CAN branch, with list selector 0x01.
                data[1] = 0x01;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = rs485ProtocolItems[i].ProtocolSerial;
                }
                var rs485PackDatas = GenCommand(data, adr, commandType);

                sendPack.Command = rs485PackDatas;
                sendPack.Cmd = commandType;
                sendPack.PackCommand = data;
                return sendPack;
            }
            // For any other protocol type, or when num is zero or negative, the pack is returned
            // with Command, Cmd and PackCommand left unset.
            return sendPack;
        }

        #region CAN
        /// <summary>
        /// 获取PACE软件版本号
        /// </summary>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();
            // Command 0xc6 with an empty payload asks for the software version.
            byte commandType = 0xc6;
            byte[] command = GenCommand(new byte[] { }, adr, commandType);
            sendPack.Command = command;
            sendPack.Cmd = commandType;
            // Among the packs built in this file, this is the only one marked as polling.
            sendPack.IsPolling = true;
            return sendPack;
        }
        #endregion
    }
}
