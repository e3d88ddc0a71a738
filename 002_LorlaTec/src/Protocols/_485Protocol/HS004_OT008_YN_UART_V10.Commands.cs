/*
 * Builds the request packets this UART protocol sends to a battery management board and hands them
 * to the shared task queue. The two parameter methods queue fifteen packets each, either to write
 * the settings held on BmsInstance or to read them back from its address. The remaining methods
 * return one packet each for the caller to send. Each packet is framed by GenCommand from a
 * payload, the board address and a command byte. The command byte is also kept on the packet's Cmd
 * field.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class HS004_OT008_YN_UART_V10 : RS485Protocal
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // The queue is taken from the container on every call, so these packets join whatever
            // traffic is already waiting in the same queue.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The status starts at 0 of 15, and 15 is the number of packets queued below. If a
            // packet is added or removed, this total must change with it.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each write builder is given the whole BmsInstance, because the packet has to carry
            // the values being written. The read builders below only need the address.
            SendPack singleOverChargeParameter = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(singleOverChargeParameter);
            SendPack singleOverDisChargeParameter = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(singleOverDisChargeParameter);
            SendPack totalOverChargeParameter = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalOverChargeParameter);
            SendPack totalOverDisChargeParameter = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalOverDisChargeParameter);
            SendPack chargeOverCurrentParameter = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(chargeOverCurrentParameter);
            SendPack disChargeOverCurrent1Parameter = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(disChargeOverCurrent1Parameter);
            SendPack disChargeOverCurrent2Parameter = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(disChargeOverCurrent2Parameter);
            SendPack fullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(fullParametersAndBatteryAlarm);
            SendPack batteryHighTemperatureParameter = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batteryHighTemperatureParameter);
            SendPack batteryLowTemperatureParameter = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batteryLowTemperatureParameter);
            SendPack shortCircuitDelayParameter = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(shortCircuitDelayParameter);
            SendPack equalizationParameter = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(equalizationParameter);
            // The order of the Enqueue calls is the order the writes are queued in.
            SendPack singleHibernateParameter = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(singleHibernateParameter);
            SendPack mosfetHighTemperatureParameter = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(mosfetHighTemperatureParameter);
            SendPack ambientTemperatureParameter = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ambientTemperatureParameter);
        }

        /// <summary>
        /// 获取参数设置
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The status shows the same 0 of 15 progress text as the write path, with the reading
            // label instead of the writing one.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack singleOverChargeParameter = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singleOverChargeParameter);
            SendPack singleOverDisChargeParameter = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singleOverDisChargeParameter);
            // Here total over-discharge is queued before total over-charge, which is the reverse
            // of the order used in SetParamSetting.
            SendPack totalOverDisChargeParameter = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalOverDisChargeParameter);
            SendPack totalOverChargeParameter = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalOverChargeParameter);
            SendPack chargeOverCurrentParameter = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(chargeOverCurrentParameter);
            SendPack disChargeOverCurrent1Parameter = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(disChargeOverCurrent1Parameter);
            SendPack disChargeOverCurrent2Parameter = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(disChargeOverCurrent2Parameter);
            SendPack fullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(fullParametersAndBatteryAlarm);
            SendPack batteryHighTemperatureParameter = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(batteryHighTemperatureParameter);
            SendPack batteryLowTemperatureParameter = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(batteryLowTemperatureParameter);
            SendPack shortCircuitDelayParameter = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(shortCircuitDelayParameter);
            // This read uses the Get builder, while the matching write in SetParamSetting uses
            // SetEqualizationParameters.
            SendPack equalizationParameter = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(equalizationParameter);
            SendPack singleHibernateParameter = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singleHibernateParameter);
            SendPack mosfetHighTemperatureParameter = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(mosfetHighTemperatureParameter);
            SendPack ambientTemperatureParameter = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ambientTemperatureParameter);
        }

        /// <summary>
        /// 获取协议序列
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // The request is command 0x60 with an empty payload. Only the address and the command
            // byte go into the frame.
            SendPack sendPack = new SendPack();
            byte cmd = 0x60;
            byte[] newcmd = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = newcmd;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <param name="language"></param>
        /// <param name="adr"></param>
        /// <param name="start"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // If neither branch below matches, this packet is returned with no Command or Cmd set.
            SendPack sendPack = new SendPack();
            byte cmd = 0x61;
            // Only the CAN and 485 protocol types produce a request, and only when num is
            // positive.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> protocols = new List<ProtocolItem>();
                protocols = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = protocols.Count;
                // The payload is three header bytes followed by one serial per protocol taken. For
                // example, with start 4, num 3 and a list of five items, only one item is taken.
                // That gives a four-byte payload: language, type, 1 and the one serial.
                byte[] data = new byte[num + 3];
                // The language flag is 0 for ZH_CN and 1 for every other language.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = (byte)ProtocolTypeEnum.CAN;
                // The count byte holds the trimmed count, so it always matches the number of
                // serial bytes that follow.
                data[2] = (byte)num;
                // num is trimmed to the protocols actually taken, so the loop stays within the
                // list when start plus num goes past its end.
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = protocols[i].ProtocolSerial;
                }
                byte[] newcmd = GenCommand(data, adr, cmd);
                sendPack.Command = newcmd;
                sendPack.Cmd = cmd;
                // PackCommand keeps the raw payload, while Command holds the frame that GenCommand
                // built around it.
                sendPack.PackCommand = data;
                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> protocols = new List<ProtocolItem>();
                protocols = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocols.Count;
                byte[] data = new byte[num + 3];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = (byte)ProtocolTypeEnum._485;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = protocols[i].ProtocolSerial;
                }
                byte[] newcmd = GenCommand(data, adr, cmd);
                sendPack.Command = newcmd;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = data;
                return sendPack;
            }
            else
            {
                // When the type is unsupported or num is zero or negative, the packet is returned
                // without being built.
                return sendPack;
            }
        }

        /// <summary>
        /// 获取MCU和软件版本轮询
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // The request is command 0xC6 with an empty payload, so the frame carries only the
            // address and the command byte.
            SendPack sendPack = new SendPack();
            byte cmd = 0xC6;
            byte[] newcmd = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = newcmd;
            sendPack.Cmd = cmd;
            // This is the only packet in this file that has IsPolling set.
            sendPack.IsPolling = true;
            return sendPack;
        }
    }
}
