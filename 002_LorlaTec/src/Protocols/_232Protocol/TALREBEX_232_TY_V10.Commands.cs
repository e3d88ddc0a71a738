/*
 * Builds outgoing command packets for one RS232 protocol class and queues the parameter reads and
 * writes for a battery management unit. The two bulk methods resolve the shared TaskManager and
 * set BmsInstance.ReadStatu to a localized progress label starting at (0/15). They then enqueue
 * fifteen packets one after another, so the device is given them in enqueue order. Writes pass the
 * whole BmsInstance to each builder, while reads pass only its address. The remaining methods each
 * return a single SendPack framed by GenCommand from a command byte, a payload and the device
 * address, and leave sending to the caller.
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
    public partial class TALREBEX_232_TY_V10 : RS232Protocal
    {
        /// <summary>
        /// Each write builder takes its values from BmsInstance, so the edited settings must
        /// already be stored there before this runs. Fifteen packets are queued here, matching the
        /// 15 in the status label. If a packet is added or removed, the label's total should change
        /// with it.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager comes from BootStrapper on every call, and every packet below goes
            // through its Transfer_Enqueue, which keeps this method free of any send or reply
            // logic.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack writeSingleOverChargeParametersPack = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeSingleOverChargeParametersPack);


            SendPack writeSingleOverDisChargeParametersPack = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeSingleOverDisChargeParametersPack);

            SendPack writeTotalOverChargeParametersPack = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeTotalOverChargeParametersPack);

            SendPack writeTotalOverDisChargeParametersPack = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeTotalOverDisChargeParametersPack);

            SendPack writeChargeOverCurrentParametersPack = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeChargeOverCurrentParametersPack);

            SendPack writeDisChargeOverCurrent1ParametersPack =
                SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeDisChargeOverCurrent1ParametersPack);

            SendPack writeDisChargeOverCurrent2ParametersPack =
                SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeDisChargeOverCurrent2ParametersPack);

            SendPack writeFullParametersAndBatteryAlarmPack = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(writeFullParametersAndBatteryAlarmPack);

            SendPack writeBatteryHighTemperatureParametersPack =
                SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeBatteryHighTemperatureParametersPack);

            SendPack writeBatteryLowTemperatureParametersPack =
                SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeBatteryLowTemperatureParametersPack);

            SendPack writeShortCircuitDelayParametersPack = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeShortCircuitDelayParametersPack);

            SendPack writeEqualizationParametersPack = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeEqualizationParametersPack);

            SendPack writeHibernateParametersPack = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(writeHibernateParametersPack);

            SendPack writeMOSFETHighTemperatureParametersPack = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeMOSFETHighTemperatureParametersPack);

            SendPack writeAmbientTemperatureParametersPack = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(writeAmbientTemperatureParametersPack);
        }

        /// <summary>
        /// Mirrors SetParamSetting with read builders that need only BmsInstance.Adr. The read
        /// order differs slightly from the write order: total over-discharge is queued before total
        /// over-charge. Replies are not parsed in this method.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack readSingleOverChargeParametersPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSingleOverChargeParametersPack);

            SendPack readSingleOverDisChargeParametersPack = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSingleOverDisChargeParametersPack);

            SendPack readTotalOverDisChargeParametersPack = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalOverDisChargeParametersPack);

            SendPack readTotalOverChargeParametersPack = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalOverChargeParametersPack);

            SendPack readChargeOverCurrentParametersPack = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readChargeOverCurrentParametersPack);

            SendPack readDisChargeOverCurrent1ParametersPack =
                ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDisChargeOverCurrent1ParametersPack);

            SendPack readDisChargeOverCurrent2ParametersPack =
                ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDisChargeOverCurrent2ParametersPack);

            SendPack readReadFullParametersAndBatteryAlarmPack = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readReadFullParametersAndBatteryAlarmPack);

            SendPack readBatteryHighTemperatureParametersPack =
                ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readBatteryHighTemperatureParametersPack);

            SendPack readBatteryLowTemperatureParametersPack =
                ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readBatteryLowTemperatureParametersPack);

            SendPack readShortCircuitDelayParametersPack = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readShortCircuitDelayParametersPack);

            // Equalization is read through GetEqualizationParameters rather than a Read-prefixed
            // builder, but it still only takes the address.
            SendPack readReadEqualizationParametersPack = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readReadEqualizationParametersPack);

            SendPack readHibernateParametersPack = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readHibernateParametersPack);

            SendPack readMOSFETHighTemperatureParametersPack = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readMOSFETHighTemperatureParametersPack);

            SendPack readAmbientTemperatureParametersPack = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readAmbientTemperatureParametersPack);
        }

        /// <summary>
        /// Requests the protocol serials with command byte 0x60 and an empty payload. Only Command
        /// and Cmd are filled in; PackCommand is not set here.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var result = new SendPack();
            var cmd = (byte)0x60;
            var sendpackbyte = GenCommand(new byte[0], adr, cmd);
            result.Command = sendpackbyte;
            result.Cmd = cmd;
            return result;
        }

        /// <summary>
        /// Packs a request for the names of a slice of one stored protocol list, chosen by
        /// protocolType. The payload has byte 0 for language, byte 1 selecting the list, byte 2
        /// holding the item count, then one ProtocolSerial byte per item. For example, CAN with
        /// start 2, num 5 and a 4-item list yields 2 items and the payload {lang, 0x00, 2, serial
        /// of item 2, serial of item 3}.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            var result = new SendPack();
            var cmd = (byte)0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                var list = new List<ProtocolItem>();
                // Skip/Take returns fewer than num items when start+num goes past the list end,
                // and num is then cut to that count.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // If start is at or past the list end, the list is empty and num becomes 0. A
                // 3-byte payload with count 0 is still framed and returned, because the num > 0
                // check above ran before the cut.
                num = list.Count;
                var data = new byte[num + 3];
                // 0 is sent for ZH_CN and 1 for every other language value.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = 0x00;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = list[i].ProtocolSerial;
                }
                // PackCommand keeps the bare payload alongside the framed Command. Among the
                // builders in this file, only GetProtocolNames sets it.
                var sendpackbyte = GenCommand(data, adr, cmd);
                result.Command = sendpackbyte;
                result.Cmd = cmd;
                result.PackCommand = data;
                return result;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                var list = new List<ProtocolItem>();
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                var data = new byte[num + 3];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = 0x01;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = list[i].ProtocolSerial;
                }
                var sendpackbyte = GenCommand(data, adr, cmd);
                result.Command = sendpackbyte;
                result.Cmd = cmd;
                result.PackCommand = data;
                return result;
            }
            else
            {
                // Any other protocol type, or num of zero or less, returns a fresh SendPack with
                // no Command or Cmd assigned, so nothing is framed for that request.
                return result;
            }
        }

        /// <summary>
        /// Requests software version information with command byte 0xC6 and no payload. Of the
        /// builders in this file, it is the only one that sets IsPolling to true.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {

            var perPack = new SendPack();
            var cmd = (byte)0xC6;
            var sendpackbyte = GenCommand(new byte[0], adr, cmd);
            perPack.Command = sendpackbyte;
            perPack.Cmd = cmd;
            perPack.IsPolling = true;
            return perPack;
        }
    }
}
