/*
 * Builds the request packets for a BMS spoken to over RS232. SetParamSetting and GetParamSetting
 * each queue fifteen packets on the TaskManager resolved from BootStrapper, one per parameter
 * group. Before queuing, each sets the BMS status text to a localized "Writing" or "Reading" label
 * with a "(0/15)" counter. GetProtocolSerials and GetProtocolNames build single packets for
 * commands 0x60 and 0x61 through GenCommand, and the second takes its serials from the CAN or
 * RS485 protocol list held on BmsInstance. None of these methods sends a packet or waits for a
 * reply; they only build or enqueue them.
 */
using System.Collections.Generic;
using System.Linq;
using LorlaTec.Model.Setting;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Abstract;
using LorlaTec.Service;
using System.Xml.Serialization;

namespace LorlaTec.Protocols
{
    public partial class TALREBEX_232_BP_KX_V10_FFFF : RS232Protocal
    {
        /// <summary>
        /// Each of the fifteen builders is given the whole BmsInstance, so it takes the values to
        /// write from there. Packets are enqueued in the order listed, one Transfer_Enqueue call
        /// per builder, which matches the 15 in the status counter.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The status is reset to zero of fifteen before the first packet is queued.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            var pack = SetSingleOverChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack);
            var pack2 = SetSingleOverDisChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack2);
            var pack3 = SetTotalOverChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack3);
            var pack4 = SetTotalOverDisChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack4);
            var pack5 = SetChargeOverCurrentParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack5);
            var pack6 = SetDisChargeOverCurrent1Parameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack6);
            var pack7 = SetDisChargeOverCurrent2Parameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack7);
            var pack8 = SetFullParametersAndBatteryAlarm(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack8);
            var pack9 = SetBatteryHighTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack9);
            var pack10 = SetBatteryLowTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack10);
            var pack11 = SetShortCircuitDelayParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack11);
            var pack12 = SetEqualizationParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack12);
            var pack13 = SetSingleHibernateParameter(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack13);
            var pack14 = SetMOSFETHighTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack14);
            var pack15 = SetAmbientTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// Read requests need only the device address, unlike the write builders. The read order is
        /// not quite the write order: the total over-discharge group is queued before total
        /// over-charge here, while SetParamSetting writes over-charge first.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var pack = ReadSingleOverChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack);
            var pack2 = ReadSingleOverDisChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);
            var pack3 = ReadTotalOverDisChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack3);
            var pack4 = ReadTotalOverChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);
            var pack5 = ReadChargeOverCurrentParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack5);
            var pack6 = ReadDisChargeOverCurrent1Parameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack6);
            var pack7 = ReadDisChargeOverCurrent2Parameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);
            var pack8 = ReadFullParametersAndBatteryAlarm(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack8);
            var pack9 = ReadBatteryHighTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);
            var pack10 = ReadBatteryLowTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack10);
            var pack11 = ReadShortCircuitDelayParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);
            var pack12 = GetEqualizationParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack12);
            var pack13 = ReadSingleHibernateParameter(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack13);
            var pack14 = ReadMOSFETHighTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack14);
            var pack15 = ReadAmbientTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack15);
        }


        /// <summary>
        /// 获取协议序号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            // Command 0x60 is sent with an empty parameter array, so only the address and command
            // byte go into the frame built by GenCommand.
            byte cmd = 0x60;
            byte[] cmdparams = new byte[0];
            byte[] data = this.GenCommand(cmdparams, adr, cmd);
            pack.Command = data;
            // Cmd keeps the bare command code next to the framed bytes in Command.
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <param name="language"></param>
        /// <param name="protocolType"></param>
        /// <param name="adr"></param>
        /// <param name="start"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // This pack is returned untouched when num is zero or negative, or when protocolType
            // is neither CAN nor _485. The caller then gets a SendPack with Command and Cmd never
            // assigned.
            SendPack pack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // Skip/Take pages through the CAN list. For example, with 10 entries, start 8 and
                // num 5, only 2 items come back, num becomes 2 and cmdparams has 5 bytes.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                byte[] cmdparams = new byte[num + 3];
                // Byte 0 is 0 for ZH_CN and 1 for any other language. Byte 1 picks the list (0x00
                // for CAN here, 0x01 in the RS485 branch). Byte 2 holds the number of serials that
                // follow.
                cmdparams[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                cmdparams[1] = 0x00;
                cmdparams[2] = (byte)num;
                // Take(num) yields fewer items when start + num goes past the end of the list, and
                // num is then cut to that count.
                for (int i = 0; i < num; i++)
                {
                    // Serials start at offset 3, right after the three header bytes, and keep the
                    // order of the protocol list.
                    cmdparams[i + 3] = list[i].ProtocolSerial;
                }
                byte[] data = this.GenCommand(cmdparams, adr, cmd);
                pack.Command = data;
                pack.Cmd = cmd;
                // PackCommand keeps the unframed parameters alongside the framed Command.
                pack.PackCommand = cmdparams;
                return pack;
            }
            // This is a separate if rather than else-if, but the CAN branch always returns, so at
            // most one branch ever builds a packet.
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // Same paging as the CAN branch, over RS485ProtocolList instead.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                byte[] cmdparams = new byte[num + 3];
                cmdparams[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // 0x01 marks the RS485 list in the request.
                cmdparams[1] = 0x01;
                cmdparams[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    cmdparams[i + 3] = list[i].ProtocolSerial;
                }
                byte[] data = this.GenCommand(cmdparams, adr, cmd);
                pack.Command = data;
                pack.Cmd = cmd;
                pack.PackCommand = cmdparams;
                return pack;
            }
            else
            {
                return pack;
            }
        }


        #region CAN

        /// <summary>
        /// For this protocol the software version request gives null instead of a SendPack, so
        /// callers receive no packet to enqueue.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        #endregion

    }
}
