/*
 * Builds command packets for a battery management device on a serial protocol and queues the
 * multi-packet ones for transfer. SetParamSetting and GetParamSetting first reset the shown
 * progress status, then build fifteen write or read packets and hand each to the TaskManager's
 * transfer queue. The write packets are built from the values on BmsInstance, while the read
 * packets need only its address. The single-packet methods pass a command byte, the address and a
 * payload to GenCommand, and store the framed bytes and the command byte in a SendPack for the
 * caller.
 */
using System.Collections.Generic;
using System.Linq;
using LorlaTec.Abstract;
using LorlaTec.Model;
using System.IO.Ports;
using LorlaTec.Service;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using LorlaTec.Enums;
using Aspose.Cells;

namespace LorlaTec.Protocols
{
    public partial class TALREBEX_232_RENNOLIA_V14 : RS232Protocal
    {

        /// <summary>
        /// Resolves the shared TaskManager and enqueues one write packet per parameter group, each
        /// built from the current values on BmsInstance, in the order written here. Nothing is sent
        /// from this method itself.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The status starts at zero of fifteen, and fifteen is the number of packets enqueued
            // below. Adding or removing a packet therefore means changing this total too, or the
            // progress text stops matching.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack writeSingleOverChargeVoltage = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeSingleOverChargeVoltage);
            SendPack writeSingleOverDisChargeVoltage = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeSingleOverDisChargeVoltage);
            SendPack writeTotalOverChargeVoltage = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeTotalOverChargeVoltage);
            SendPack writeTotalOverDisChargeVoltage = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeTotalOverDisChargeVoltage);
            SendPack ditChargeCurrent = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ditChargeCurrent);
            SendPack ditDisChargeCurrent = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(ditDisChargeCurrent);
            SendPack disChargeCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(disChargeCurrent2);
            SendPack writeFullPara = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(writeFullPara);
            SendPack writeTempAlarm = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeTempAlarm);
            SendPack writeTempProtect = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeTempProtect);
            SendPack writeShortCircuitDelay = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeShortCircuitDelay);
            SendPack writeEqualizationPara = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeEqualizationPara);
            SendPack writeSigleSleepPara = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(writeSigleSleepPara);
            SendPack writeMOSFETHeatProtectBoundary = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeMOSFETHeatProtectBoundary);
            SendPack writeAmbientTempProtectBoundary = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeAmbientTempProtectBoundary);
        }

        /// <summary>
        /// Mirror of SetParamSetting for reading: each request needs only BmsInstance.Adr. The
        /// queue order is not the same as the write order, because total over-discharge is
        /// requested before total over-charge.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Same zero-of-fifteen counter as the write path; fifteen read requests follow.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack readSingleOverChargeVoltage = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSingleOverChargeVoltage);
            SendPack readSingleOverDisChargeVoltage = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSingleOverDisChargeVoltage);
            SendPack readTotalOverDisChargeVoltage = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalOverDisChargeVoltage);
            SendPack readTotalOverChargeVoltage = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalOverChargeVoltage);
            SendPack readChargeCurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readChargeCurrent);
            SendPack ReadDisChargeCurrent = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadDisChargeCurrent);
            SendPack ReadDisChargeCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadDisChargeCurrent2);
            SendPack ReadFullPara = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadFullPara);
            SendPack ReadTempAlarm = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadTempAlarm);
            SendPack ReadTempProtect = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadTempProtect);
            SendPack ReadShortCircuitDelay = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadShortCircuitDelay);
            SendPack ReadEqualizationPara = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadEqualizationPara);
            SendPack writeSigleSleepPara = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(writeSigleSleepPara);
            SendPack writeMOSFETHeatProtectBoundary = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(writeMOSFETHeatProtectBoundary);
            SendPack writeAmbientTempProtectBoundary = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(writeAmbientTempProtectBoundary);
        }

        /// <summary>
        /// Command 0x60 with an empty payload, so GenCommand frames only the address and command
        /// byte. PackCommand is left unset.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte CMD = 0x60;
            byte[] command = GenCommand(new byte[] { }, adr, CMD);
            sendPack.Command = command;
            sendPack.Cmd = CMD;
            return sendPack;
        }

       
        /// <summary>
        /// Requests names for one page of protocol serials. The payload is: byte 0 is the language
        /// (0 for ZH_CN, 1 for any other), byte 1 is the list type (0 for CAN, 1 for 485), byte 2
        /// is the item count, and then one serial byte per item.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();
            byte CMD = 0x61;
            // Example: start 8, num 5, and a CAN list of 10 items. Skip(8).Take(5) yields 2 items,
            // so num becomes 2 and data is 5 bytes: language, 0x00, 0x02 and the two serials.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> temp = new List<ProtocolItem>();
                // Takes the page starting at index start. If fewer than num items remain, num is
                // cut to the items taken.
                temp = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = temp.Count;
                // Three header bytes precede the serials, so the serial for item i is written at i
                // + 3.
                byte[] data = new byte[num + 3];

                data[0] = (byte)(language==LanguageTypeEnum.ZH_CN?0:1);
                data[1] = 0x00;
                // The count is cast to a single byte, so the header holds page sizes up to 255.
                data[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = temp[i].ProtocolSerial;
                }
                byte[] command = GenCommand(data, adr, CMD);
                sendPack.Command = command;
                sendPack.Cmd = CMD;
                // Unlike the empty-payload commands, this keeps the raw payload alongside the
                // framed command.
                sendPack.PackCommand = data;
                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> temp = new List<ProtocolItem>();
                // Same paging as the CAN branch, read from the 485 list.
                temp =BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = temp.Count;
                byte[] data = new byte[num + 3];

                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = 0x01;
                data[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = temp[i].ProtocolSerial;
                }
                byte[] command = GenCommand(data, adr, CMD);
                sendPack.Command = command;
                sendPack.Cmd = CMD;
                sendPack.PackCommand = data;
                return sendPack;
            }
            // Reached when num is zero or negative, or when the protocol type is neither CAN nor
            // _485. The returned SendPack then has no Command, Cmd or PackCommand set.
            return sendPack;
           
        }

       

        /// <summary>
        /// Command 0x7B with an empty payload, framed the same way as GetProtocolSerials.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte CMD = 0x7B;
            byte[] command = GenCommand(new byte[] { }, adr, CMD);
            sendPack.Command = command;
            sendPack.Cmd = CMD;
            return sendPack;
        }

        #region CAN协议
        /// <summary>
        /// Returns no packet at all for this protocol, so any caller must handle null rather than
        /// an empty SendPack.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
        #endregion

    }
}
