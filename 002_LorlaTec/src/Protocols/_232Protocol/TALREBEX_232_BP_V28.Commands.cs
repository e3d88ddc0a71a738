/*
 * Builds outgoing request packets for a serial BMS protocol and queues full parameter read and
 * write batches. SetParamSetting and GetParamSetting each put a localized progress status on
 * BmsInstance, then enqueue fifteen SendPacks, in a fixed order, on the TaskManager resolved from
 * BootStrapper. Every other method returns one SendPack whose Command comes from
 * GenCommand(payload, address, command byte), with Cmd holding that same byte so a reply can be
 * matched to it.
 */
using System;
using System.Windows;using System.Collections.Generic;using System.Linq;using System.Text;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V28 : RS232Protocal
    {
        /// <summary>
        /// Queues fifteen write packets, matching the "(0/15)" in the status; they enter the
        /// transfer queue in the order of these calls. Each Set builder takes the whole BmsInstance
        /// because it reads the values to write from it, while the read builders in GetParamSetting
        /// need only the address.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The counter starts at 0 here and nothing in this method moves it forward.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack readPack = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(readPack);
            SendPack SetSingleOverDisChargeParameters = this.SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetSingleOverDisChargeParameters);
            SendPack SetTotalOverChargeParameters = this.SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetTotalOverChargeParameters);
            SendPack SetTotalOverDisChargeParameters = this.SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetTotalOverDisChargeParameters);
            SendPack SetChargeOverCurrentParameters = this.SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetChargeOverCurrentParameters);
            SendPack SetDisChargeOverCurrent1Parameters = this.SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetDisChargeOverCurrent1Parameters);
            SendPack SetDisChargeOverCurrent2Parameters = this.SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetDisChargeOverCurrent2Parameters);
            SendPack SetFullParametersAndBatteryAlarm = this.SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(SetFullParametersAndBatteryAlarm);
            SendPack SetBatteryHighTemperatureParameters = this.SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetBatteryHighTemperatureParameters);
            SendPack SetBatteryLowTemperatureParameters = this.SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetBatteryLowTemperatureParameters);
            SendPack SetShortCircuitDelayParameters = this.SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetShortCircuitDelayParameters);
            SendPack SetEqualizationParameters = this.SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetEqualizationParameters);
            SendPack SetHibernateParameter = this.SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(SetHibernateParameter);
            SendPack SetMOSFETHighTemperatureParameters = this.SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetMOSFETHighTemperatureParameters);
            SendPack SetAmbientTemperatureParameters = this.SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SetAmbientTemperatureParameters);
        }

        /// <summary>
        /// Read counterpart of SetParamSetting, also fifteen packets, each built from
        /// BmsInstance.Adr alone. The total over-discharge read is queued before the total
        /// over-charge read, the reverse of the write order.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Uses the "Reading" resource with the same "(0/15)" counter format as the write
            // batch.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack readPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readPack);
            SendPack ReadSingleOverDisChargeParameters = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadSingleOverDisChargeParameters);
            SendPack ReadTotalOverDisChargeParameters = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadTotalOverDisChargeParameters);
            SendPack ReadTotalOverChargeParameters = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadTotalOverChargeParameters);
            SendPack ReadChargeOverCurrentParameters = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadChargeOverCurrentParameters);
            SendPack ReadDisChargeOverCurrent1Parameters = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadDisChargeOverCurrent1Parameters);
            SendPack ReadDisChargeOverCurrent2Parameters = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadDisChargeOverCurrent2Parameters);
            SendPack ReadFullParametersAndBatteryAlarm = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadFullParametersAndBatteryAlarm);
            SendPack ReadBatteryHighTemperatureParameters = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadBatteryHighTemperatureParameters);
            SendPack ReadBatteryLowTemperatureParameters = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadBatteryLowTemperatureParameters);
            SendPack ReadShortCircuitDelayParameters = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadShortCircuitDelayParameters);
            SendPack GetEqualizationParameters = this.GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(GetEqualizationParameters);
            SendPack ReadHibernateParameter = this.ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadHibernateParameter);
            SendPack ReadMOSFETHighTemperatureParameters = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadMOSFETHighTemperatureParameters);
            SendPack ReadAmbientTemperatureParameters = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ReadAmbientTemperatureParameters);
        }

        /// <summary>
        /// Command byte 96 with an empty payload, so the frame carries only the address and
        /// command.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 96;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Requests one page of protocol names for the CAN list or the RS485 list held on
        /// BmsInstance.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 97;
            // num is cut to the number of items left after Skip(start).
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                // CAN payload is [language flag, 0, count, serial...]. Example: with 10 CAN items,
                // start = 8 and num = 5, Take yields 2 items, so num becomes 2 and the 5-byte
                // payload is [flag, 0, 2, serial of item 8, serial of item 9].
                List<ProtocolItem> CANProtocolNames = new List<ProtocolItem>();
                CANProtocolNames = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = CANProtocolNames.Count;
                byte[] array = new byte[num + 3];
                // The flag is 0 only for ZH_CN and 1 for any other language.
                array[0] = (byte)((language != LanguageTypeEnum.ZH_CN) ? 1 : 0);
                array[1] = (byte)0;
                // The count is cast to a byte, so it holds the real count only while at most 255
                // items are taken.
                array[2] = (byte)num;
                for (int j = 0; j < num; j++)
                {
                    array[j + 3] = CANProtocolNames[j].ProtocolSerial;
                }

                byte[] command = GenCommand(array, adr, cmd);
                sendPack.Command = command;
                sendPack.Cmd = cmd;
                // PackCommand keeps the raw payload next to the full framed Command.
                sendPack.PackCommand = array;
                return sendPack;
            }

            // Same layout as the CAN branch, except byte 1 is 1 to mark the RS485 list.
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                byte[] array2 = new byte[num + 3];
                array2[0] = (byte)((language != LanguageTypeEnum.ZH_CN) ? 1 : 0);
                array2[1] = (byte)1;
                array2[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    array2[i + 3] = list[i].ProtocolSerial;
                }

                byte[] command2 = GenCommand(array2, adr, cmd);
                sendPack.Command = command2;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = array2;
                return sendPack;
            }

            // Any other protocol type, or num <= 0, returns a SendPack with no Command and no Cmd
            // set.
            return sendPack;
        }

        /// <summary>
        /// Command byte 100 with an empty payload.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 100;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Writes the string in SystemCfgs[9].Configs[0] as a fixed 14-byte payload: one length
        /// byte that is always 13, then up to 13 ASCII bytes.
        /// </summary>
        public override SendPack SetCloudKey(BMS Instance)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 101;
            // A null SetStrValue would throw at the Length check below.
            string text = Instance.SystemCfgs[9].Configs[0].SetStrValue;
            if (text.Length > 13)
            {
                // Cutting to 13 characters keeps the copy inside the payload, because
                // Encoding.ASCII gives exactly one byte per character and turns any non-ASCII
                // character into '?'.
                text = text.Substring(0, 13);
            }

            // A key shorter than 13 characters leaves its trailing bytes zero. For example, "AB12"
            // gives [13, 'A', 'B', '1', '2', 0 x 9], and the length byte still reads 13.
            byte[] array = new byte[14];
            array[0] = 13;
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Array.Copy(bytes, 0, array, 1, bytes.Length);
            byte[] command = GenCommand(array, Instance.Adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Read counterpart of SetCloudKey, using command byte 102 and an empty payload.
        /// </summary>
        public override SendPack GetCloudKey(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 102;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Command byte 198 with an empty payload.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 198;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            // Of the builders here, only this one marks its packet as polling.
            sendPack.IsPolling = true;
            return sendPack;
        }

        /// <summary>
        /// Command byte 128 with an empty payload.
        /// </summary>
        public override SendPack GetMCUInfo(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 128;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }


    }
}
