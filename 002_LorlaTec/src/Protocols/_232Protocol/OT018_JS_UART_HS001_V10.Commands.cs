/*
 * Builds request frames for a BMS device on a UART/RS232 link. The bulk write and read routines
 * push their frames into the shared TaskManager transfer queue, while the single-frame requests
 * for protocol serials, protocol names and software version are returned to the caller. Every
 * frame is built by GenCommand from a payload, the device address and a one-byte command code, and
 * that code is also stored in SendPack.Cmd. Before queueing, each bulk routine sets
 * BmsInstance.ReadStatu to a localized progress text starting at (0/15), which matches the fifteen
 * frames it enqueues.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// OT-018-JS-UART-HS-001-V10
    /// UART协议
    /// </summary>
    public partial class OT018_JS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Writes the full parameter set. Each Set... builder receives the whole BmsInstance so it
        /// can take the values to write from it, and the fifteen frames are enqueued in the order
        /// shown.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<Model.TaskManager>();
            // The progress suffix starts at 0 of 15 because exactly fifteen write frames are
            // queued below.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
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
            var sendPack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack8);
            var sendPack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack9);
            var sendPack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack10);
            var sendPack11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack11);
            var sendPack12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack12);
            var sendPack13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack13);
            var sendPack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack14);
            var sendPack15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack15);
        }
        /// <summary>
        /// Reads the same fifteen parameter groups that SetParamSetting writes. The read builders
        /// need only the device address. Total over-discharge is queued before total over-charge
        /// here, which reverses the write order, and equalization is read through
        /// GetEqualizationParameters.
        /// </summary>
        public override void GetParamSetting()
        {
            Model.TaskManager taskManager = BootStrapper.Resolve<Model.TaskManager>();
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var sendPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack);
            var sendPack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack2);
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
            var sendPack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack8);
            var sendPack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack9);
            var sendPack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack10);
            var sendPack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack11);
            var sendPack12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack12);
            var sendPack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack13);
            var sendPack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack14);
            var sendPack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack15);
        }
        /// <summary>
        /// Requests the protocol serial list with command 0x60 and an empty payload, so the frame
        /// carries only the address and command.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();

            byte command = 0x60;
            byte[] buffer = GenCommand(new byte[] { }, adr, command);
            sendPack.Command = buffer;
            sendPack.Cmd = command;

            return sendPack;
        }
        /// <summary>
        /// Builds a 0x61 request naming a slice of a protocol list. The payload is: byte 0 set to 0
        /// for ZH_CN and 1 for any other language, byte 1 selecting the list, byte 2 holding the
        /// count, then one ProtocolSerial byte per entry. The RS232 branch takes entries from
        /// CANProtocolList and the _485 branch from RS485ProtocolList.
        /// </summary>
        public override SendPack GetProtocolNames(Model.Setting.LanguageTypeEnum language, Model.Setting.ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();
            var command = (byte)0x61;
            if (protocolType == Model.Setting.ProtocolTypeEnum.RS232 && num > 0)
            {
                var protocols = new List<Model.Setting.ProtocolItem>();
                // Take(num) returns fewer items when the list holds less than start + num entries,
                // and num is then cut to that count.
                protocols = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = protocols.Count;
                // Example: start 4 and num 10 over a list of 8 entries gives 4 protocols, so Data
                // is 7 bytes long and Data[2] is 4.
                byte[] Data = new byte[num + 3];

                Data[0] = (byte)(language == Model.Setting.LanguageTypeEnum.ZH_CN ? 0 : 1);
                // The RS232 branch writes selector 0 here, and the _485 branch below writes 1.
                Data[1] = 0;
                Data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    Data[i + 3] = protocols[i].ProtocolSerial;
                }

                byte[] buffer = GenCommand(Data, adr, command);
                sendPack.Command = buffer;
                sendPack.Cmd = command;
                // PackCommand keeps the raw payload without framing, next to the framed buffer in
                // Command.
                sendPack.PackCommand = Data;
                return sendPack;
            }
            else if (protocolType == Model.Setting.ProtocolTypeEnum._485 && num > 0)
            {
                var protocols = new List<Model.Setting.ProtocolItem>();
                // Uses the same slicing as the RS232 branch, so num is again cut to the number of
                // entries actually available.
                protocols = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocols.Count;
                byte[] Data = new byte[num + 3];

                Data[0] = (byte)(language == Model.Setting.LanguageTypeEnum.ZH_CN ? 0 : 1);
                Data[1] = 1;
                Data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    Data[i + 3] = protocols[i].ProtocolSerial;
                }

                byte[] buffer = GenCommand(Data, adr, command);
                sendPack.Command = buffer;
                sendPack.Cmd = command;
                sendPack.PackCommand = Data;
                return sendPack;
            }
            // Reached when num is zero or negative or the protocol type matches neither branch.
            // The SendPack is returned without Command or Cmd set.
            return sendPack;
        }
        /// <summary>
        /// Requests software version information with command 0xC6 and an empty payload.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();

            byte command = 0xc6;
            byte[] buffer = GenCommand(new byte[] { }, adr, command);
            sendPack.Command = buffer;
            sendPack.Cmd = command;
            // This is the only request in this file marked IsPolling.
            sendPack.IsPolling = true;

            return sendPack;
        }
    }
}
