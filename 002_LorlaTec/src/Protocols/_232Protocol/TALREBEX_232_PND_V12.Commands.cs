/*
 * Builds and queues the request packets used to write and read device settings for the device at
 * BmsInstance.Adr. SetParamSetting and GetParamSetting each resolve the shared TaskManager, reset
 * BmsInstance.ReadStatu to a "(0/15)" progress label and enqueue fifteen parameter-group actions
 * in a fixed order. The remaining methods each pick a one-byte command code, frame an optional
 * payload with the address through GenCommand, and return a SendPack that carries the framed bytes
 * and the command code.
 */
using Newtonsoft.Json.Linq;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PND_V12 : RS232Protocal
    {
        /// <summary>
        /// Queues one write action per parameter group, fifteen in all (packActions to
        /// packActions14), so the "/15" in the status label matches the number of groups; adding or
        /// removing a group means changing both.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The status text starts at zero of fifteen before anything is queued.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // The write builders take the whole BmsInstance, so each encodes values held on it,
            // while the read builders below take only the address.
            var packActions = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions);

            var packActions1 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions1);

            var packActions2 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions2);

            var packActions3 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions3);

            var packActions4 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions4);

            var packActions5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions5);

            var packActions6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions6);

            var packActions7 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(packActions7);

            var packActions8 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions8);

            var packActions9 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions9);

            var packActions10 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions10);

            var packActions11 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions11);

            var packActions12 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(packActions12);

            var packActions13 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions13);

            var packActions14 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packActions14);
        }

        /// <summary>
        /// Queues the fifteen matching read actions. The order matches SetParamSetting except that
        /// total over-discharge is read before total over-charge.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var packActions = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions);

            var packActions1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions1);

            var packActions2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions2);

            var packActions3 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions3);

            var packActions4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions4);

            var packActions5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions5);

            var packActions6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions6);

            var packActions7 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions7);

            var packActions8 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions8);

            var packActions9 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions9);

            var packActions10 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions10);

            var packActions11 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions11);

            var packActions12 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions12);

            var packActions13 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions13);

            var packActions14 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packActions14);
        }

        public override SendPack GetProtocolSerials(byte adr)
        {
            var sendPack = new SendPack();
            // "60" parsed as hex gives 0x60 (96); the payload is empty, so the frame holds only
            // the address and command.
            byte cmd = (byte)Convert.ToInt32("60", 16);
            var command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Requests protocol names for a window of the stored protocol list, starting at start and
        /// up to num entries; the 232 type reads CANProtocolList and the 485 type reads
        /// RS485ProtocolList.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            var sendPack = new SendPack();
            byte cmd = (byte)Convert.ToInt32("61", 16);
            // Payload layout: byte 0 is language (0 for ZH_CN, 1 for any other), byte 1 is the
            // protocol-type flag, byte 2 is the entry count, then one ProtocolSerial byte per
            // entry.
            if (protocolType == ProtocolTypeEnum._232 && num > 0)
            {
                // If fewer than num entries remain after start, num is cut to those taken.
                var namelist = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // Example: with six entries, start 4 and num 5, Skip leaves two entries, so num
                // becomes 2 and the payload is 5 bytes long.
                num = namelist.Count;
                var sendByte = new byte[num + 3];

                sendByte[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // Inside this branch protocolType is always _232, so this flag is always 0.
                sendByte[1] = (byte)(protocolType == ProtocolTypeEnum._485 ? 1 : 0);
                // The count is cast to a byte, so it only holds values up to 255.
                sendByte[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    sendByte[i + 3] = namelist[i].ProtocolSerial;
                }

                var command = GenCommand(sendByte, adr, cmd);
                sendPack.Command = command;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = sendByte;
                return sendPack;
            }
            // Same layout as the branch above, but entries come from RS485ProtocolList and the
            // flag byte is always 1.
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {

                var namelist = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = namelist.Count;
                var sendByte = new byte[num + 3];

                sendByte[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                sendByte[1] = (byte)(protocolType == ProtocolTypeEnum._485 ? 1 : 0);
                sendByte[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    sendByte[i + 3] = namelist[i].ProtocolSerial;
                }

                var command = GenCommand(sendByte, adr, cmd);
                sendPack.Command = command;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = sendByte;
                return sendPack;
            }
            // Reached when num is zero or negative or the type is neither 232 nor 485; the
            // returned SendPack has no Command or Cmd set.
            return sendPack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            var sendPack = new SendPack();
            // "C6" parsed as hex gives 0xC6 (198), again with an empty payload.
            byte cmd = (byte)Convert.ToInt32("C6", 16);
            var command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            // Only this request is marked as polling; none of the other packets built in this file
            // set IsPolling.
            sendPack.IsPolling = true;
            return sendPack;
        }
    }
}
