/*
 * Builds serial command packets for a battery management unit and queues or returns them for
 * sending. SetParamSetting and GetParamSetting each queue a fixed batch of fifteen parameter
 * packets on the TaskManager resolved from BootStrapper, and set a progress text on BmsInstance
 * first. The other builders return a single SendPack. Each packet's frame comes from GenCommand,
 * which takes a payload, the target address and a one-byte command code. The builders here store
 * that frame in Command and the code in Cmd. Both batch methods read BmsInstance, so it must be
 * set before they are called.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V22 : RS232Protocal
    {
        /// <summary>
        /// Queues one write packet per parameter group, fifteen in all, in the order below. Each
        /// packet is built from the values currently held in BmsInstance.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is looked up from the container on every call, not kept in a field,
            // so each batch goes to whatever instance BootStrapper resolves at that moment.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The braces hold integer constants, so the text always ends in "(0/15)", for example
            // "Writing(0/15)" if the resource gives "Writing". The 15 equals the number of packets
            // queued below. Any later change to the first number is made outside this method.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}({0}/{15})";
            // Each Set… builder takes the whole BMS object, while the read builders in
            // GetParamSetting take only its address.
            SendPack sendPack5 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack5);
            SendPack sendPack6 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack6);

            SendPack sendPack7 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack7);
            SendPack sendPack8 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack8);
            SendPack sendPack9 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack9);
            SendPack sendPack10 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack10);
            SendPack sendPack11 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack11);

            SendPack sendPack12 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack12);
            SendPack sendPack13 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack13);
            SendPack sendPack14 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack14);
            SendPack sendPack15 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack15);
            SendPack sendPack16 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack16);
            SendPack sendPack17 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack17);
            SendPack sendPack18 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack18);
            SendPack sendPack19 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack19);

        }

        /// <summary>
        /// Queues fifteen read requests, all addressed to BmsInstance.Adr, with the same progress
        /// text pattern built from the "Reading" resource.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}({0}/{15})";

            SendPack sendPack5 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack5);
            SendPack sendPack6 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack6);
            // Total over-discharge is requested before total over-charge here, the reverse of the
            // order SetParamSetting writes them in.
            SendPack sendPack7 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack7);
            SendPack sendPack8 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack8);
            SendPack sendPack9 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack9);
            SendPack sendPack10 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack10);
            SendPack sendPack11 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack11);
            SendPack sendPack12 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack12);
            SendPack sendPack13 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack13);
            SendPack sendPack14 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack14);
            SendPack sendPack15 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack15);
            // The equalization group is fetched by GetEqualizationParameters rather than a Read…
            // method, but it is queued the same way as its neighbours.
            SendPack sendPack16 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack16);
            SendPack sendPack17 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack17);
            SendPack sendPack18 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack18);
            SendPack sendPack19 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack19);
        }

        /// <summary>
        /// Command 0x60 carries no payload, so the frame holds only the address and the command
        /// code.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x60;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Builds command 0x61, whose payload asks for protocol names by serial number. The payload
        /// layout is: byte 0 is 0 for ZH_CN and 1 for any other language, byte 1 selects the bus,
        /// byte 2 is the count, and one ProtocolSerial byte per item follows.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x61;
            // A CAN request uses CANProtocolList and puts bus byte 0 in the payload. A num of zero
            // or below skips this branch.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> newProtocolList = new List<ProtocolItem>();
                // Take returns fewer items when start + num runs past the end of the list, and num
                // is then cut to that count.
                newProtocolList = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // Example: with a four-item list, start 2 and num 5, Skip leaves two items, so num
                // becomes 2 and the payload is 5 bytes long.
                num = newProtocolList.Count;
                byte[] newProtocol = (new byte[num + 3]);
                newProtocol[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                newProtocol[1] = 0;
                // The count is cast to a single byte. For more than 255 items it wraps modulo 256;
                // for example, 300 is sent as 44, while all 300 serials still follow in the array.
                newProtocol[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    newProtocol[i + 3] = newProtocolList[i].ProtocolSerial;
                }
                byte[] command = GenCommand(newProtocol, adr, cmd);
                sendPack.Command = command;
                sendPack.Cmd = cmd;
                // PackCommand receives the same payload array used to build the frame, not a
                // separate copy.
                sendPack.PackCommand = newProtocol;
                return sendPack;
            }
            // The RS-485 branch matches the CAN branch except that it reads RS485ProtocolList and
            // writes bus byte 1.
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> newProtocolList = new List<ProtocolItem>();
                // The same applies here to RS485ProtocolList.
                newProtocolList = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = newProtocolList.Count;
                byte[] newProtocol = (new byte[num + 3]);
                newProtocol[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                newProtocol[1] = 1;
                newProtocol[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    newProtocol[i + 3] = newProtocolList[i].ProtocolSerial;
                }
                byte[] command = GenCommand(newProtocol, adr, cmd);
                sendPack.Command = command;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = newProtocol;
                return sendPack;
            }
            // Any other protocol type, or a num of zero or below, reaches this line. The SendPack
            // comes back with Command, Cmd and PackCommand left unset by this method, so callers
            // cannot tell it from a built packet by its return value alone.
            return sendPack;
        }

        public override SendPack GetSpecialPara(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetSoldershtsStatus(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetSoldershtsStatus(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetCalibrationParameters(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetCalibrationParameters(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetLowBatteryCutOffParameters(BMS bms) => throw new NotImplementedException();

        public override SendPack GetLowBatteryCutOffParameters(byte adr) => throw new NotImplementedException();

        public override SendPack SetHighBatteryCutOffParameters(BMS bms) => throw new NotImplementedException();

        public override SendPack GetHighBatteryCutOffParameters(byte adr) => throw new NotImplementedException();

        public override SendPack SetIPParameter(BMS bms) => throw new NotImplementedException();

        public override SendPack GetIPParameter(byte adr) => throw new NotImplementedException();

        public override SendPack SetSendIntervalOfBoard(BMS bms) => throw new NotImplementedException();

        public override SendPack GetSendIntervalOfBoard(byte adr) => throw new NotImplementedException();

        public override SendPack GetSatelliteNumOfBoard(byte adr) => throw new NotImplementedException();

        public override SendPack SetMileage(BMS bms) => throw new NotImplementedException();

        public override SendPack GetMileage(byte adr) => throw new NotImplementedException();

        public override SendPack SetCloudKey(BMS bms) => throw new NotImplementedException();

        public override SendPack GetCloudKey(byte adr) => throw new NotImplementedException();

        public override SendPack GetCalibrateSmallCurrent(byte adr) => throw new NotImplementedException();

        public override int Connect(int canindex, int baudrate) => throw new NotImplementedException();

        public override int CANPolling(uint id) => throw new NotImplementedException();

        public override void AnalyseData(CAN_OBJ rPack) => throw new NotImplementedException();

        /// <summary>
        /// Command 0xC6 has an empty payload, like 0x60.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xC6;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            // This is the only packet built in this file that sets IsPolling, so it is marked
            // differently from the parameter and protocol requests.
            sendPack.IsPolling = true;
            return sendPack;
        }

        public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr) => throw new NotImplementedException();

        public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr) => throw new NotImplementedException();

        public override SendPack GetMCUInfo(byte adr) => throw new NotImplementedException();
    }
}
