/*
 * Builds the outgoing RS485 command packets for one battery pack: batches of parameter writes and
 * reads, protocol serial and protocol name queries, and a software version query. Each builder
 * frames a payload with GenCommand, using the pack address and a command byte, and returns a
 * SendPack that carries the framed bytes and the command byte. SetParamSetting and GetParamSetting
 * each resolve the TaskManager and enqueue fifteen requests in a fixed order, after resetting
 * BmsInstance.ReadStatu to a "(0/15)" progress text. The write builders take the whole
 * BmsInstance, while the read builders need only its address.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_WELNOTEC_V10 : LorlaTec.Abstract.RS485Protocal
    {
        /// <summary>
        /// Queues one write request per parameter group. Each builder reads its values from
        /// BmsInstance, so those values must be filled in before this runs. The requests go to
        /// Transfer_Enqueue in the order listed here.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from the BootStrapper on every call and is not stored in
            // this class.
            var taskManager =
                LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Model.TaskManager>();

            // The "(0/15)" suffix matches the fifteen requests queued below and starts the
            // progress display at zero.
            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            var res1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res1);
            
            var res2 =SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res2);
            var res3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res3);
            var res4 =SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res4);
            var res5 =SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res5);
            
            
            var res6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(res6);
            var res7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(res7);
            
            var res8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(res8);
            var res9 =SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res9);
            var res10 =SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res10);
            var res11 =SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res11);
            
            var res12 =SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res12);
            var res13 =SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(res13);
            var res14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res14);
            var res15 =SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(res15);
            
        }

        /// <summary>
        /// Mirrors SetParamSetting for reads, using only BmsInstance.Adr. Here the total
        /// over-discharge read is queued before the total over-charge read.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager =
               LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Model.TaskManager>();

            // The "(0/15)" suffix again matches the fifteen read requests queued below.
            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading")+ "(0/15)";
            var res1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res1);
            
            var res2 =ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res2);
            var res3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res3);
            var res4 =ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res4);
            var res5 =ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res5);
            var res6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res6);
            var res7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res7);
            var res8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res8);
            var res9 =ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res9);
            var res10 =ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res10);
            var res11 =ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res11);
            
            var res12 =GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res12);
            var res13 =ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res13);
            var res14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res14);
            var res15 =ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(res15);
        }

        public override LorlaTec.Interface.SendPack GetProtocolSerials(byte adr)
        {
            LorlaTec.Interface.SendPack res = new LorlaTec.Interface.SendPack();
            // Command 0x60 is sent with an empty payload, so the frame carries only the address
            // and the command byte.
            byte cmd = 0x60;
            var cmd_embed = new byte[0];
            var cmd_res = GenCommand(cmd_embed, adr, cmd);
            res.Command = cmd_res;
            res.Cmd = cmd;
            return res;
        }


        /// <summary>
        /// Requests names for a window of the pack's protocol list, taking num entries from index
        /// start. Only the CAN and 485 types produce a command.
        /// </summary>
        public override LorlaTec.Interface.SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            var _send = new LorlaTec.Interface.SendPack();
            byte cmd = 0x61;

            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                var pItem = new List<ProtocolItem>();
                // Take may return fewer than num items near the end of the list; num is then cut
                // to that count.
                pItem = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = pItem.Count;
                // The payload is three header bytes followed by one serial per item. Byte 0 is
                // 0x00 for ZH_CN and 0x01 for any other language, byte 1 selects the list (0x00
                // for CAN), and byte 2 is the count. For example, with a four-item list, start 2
                // and num 3, Take yields two items, so num becomes 2 and the buffer is 5 bytes.
                var _cmd_buffer = new byte[num+3];
                _cmd_buffer[0] = (byte)(language==LanguageTypeEnum.ZH_CN? 0x00:0x01);
                _cmd_buffer[1] = (byte)(0x00);
                // The count is cast to a byte, so only its low eight bits reach the payload.
                _cmd_buffer[2] = (byte)(num);
                for (var i = 0; i < num; i++)
                {
                    _cmd_buffer[i + 3] = pItem[i].ProtocolSerial;
                }
                var _cmd = GenCommand(_cmd_buffer, adr, cmd);
                _send.Command = _cmd;
                _send.Cmd = cmd;
                // PackCommand keeps the unframed payload next to the framed Command.
                _send.PackCommand = _cmd_buffer;
                return _send;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {

                var pItem = new List<ProtocolItem>();
                pItem = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = pItem.Count;
                var _cmd_buffer = new byte[num+3];
                _cmd_buffer[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0x00 : 0x01);
                // 0x01 marks the RS485 list. The rest of the layout is the same as in the CAN
                // branch.
                _cmd_buffer[1] = (byte)(0x01);
                _cmd_buffer[2] = (byte)(num);
                for (var i = 0; i < num; i++)
                {
                    _cmd_buffer[i + 3] = pItem[i].ProtocolSerial;
                }
                var _cmd = GenCommand(_cmd_buffer, adr, cmd);
                _send.Command = _cmd;
                _send.Cmd = cmd;
                _send.PackCommand = _cmd_buffer;
                return _send;
            }
            // This point is reached when num is zero or negative, or when protocolType is neither
            // CAN nor _485. The SendPack is then returned with no Command or Cmd set.
            return _send;
        }

        public override LorlaTec.Interface.SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            LorlaTec.Interface.SendPack res = new LorlaTec.Interface.SendPack();
            // Command 0xC6 is sent with an empty payload, the same way as the serials query.
            byte cmd = 0xC6;//198
            var cmd_embed = new byte[0];
            var cmd_res = GenCommand(cmd_embed, adr, cmd);
            res.Command = cmd_res;
            res.Cmd = cmd;
            // This is the only builder in this file that marks its pack as polling.
            res.IsPolling = true;
            return res;
        }
    }
}
