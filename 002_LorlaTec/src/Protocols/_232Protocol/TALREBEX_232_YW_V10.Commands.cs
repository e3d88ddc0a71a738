/*
 * Builds outgoing command packets for a battery management device on a serial link, and queues
 * batches of them. SetParamSetting and GetParamSetting each set BmsInstance.ReadStatu to a
 * "(0/15)" progress text. Each then adds fifteen write or read requests to the TaskManager taken
 * from BootStrapper. Every other method returns a SendPack whose Cmd holds the command byte and
 * whose Command holds the frame built by GenCommand from a payload, the device address and that
 * byte. Only the protocol-name query, the cloud-key write and the 0xFF status query carry a
 * payload; the others send an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorlaTec.Enums;
using LorlaTec.Model;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Service;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_YW_V10 : RS232Protocal
    {
        /// <summary>
        /// Builds each write packet from the current BmsInstance values and enqueues it at once, so
        /// the queue order is the order written here. There are exactly fifteen enqueues, which
        /// matches the "/15" in the status text; adding or removing a step leaves that total out of
        /// step.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Only the starting progress text is set here; this method never advances the counter.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing")+"(0/15)";

            var overchargedata = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(overchargedata);

            var overdischargedata = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(overdischargedata);

            var totaloverchargedata = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totaloverchargedata);

            var totaloverdischargedata = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totaloverdischargedata);

            var chargeovercurrentdata = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(chargeovercurrentdata);

            var dischargeovercurrent1data = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(dischargeovercurrent1data);

            var dischargeovercurrent2data = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(dischargeovercurrent2data);

            var fullparametersandbatteryalarmdata = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(fullparametersandbatteryalarmdata);

            var batteryhightemperaturedata = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batteryhightemperaturedata);

            var batterylowtemperaturedata = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batterylowtemperaturedata);

            var shortcircuitdelaydata = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(shortcircuitdelaydata);

            var equalizationdata = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(equalizationdata);

            var singlehibernatedata = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(singlehibernatedata);

            var mosfethightemperaturedata = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(mosfethightemperaturedata);

            var ambienttemperaturedata=SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ambienttemperaturedata);
        }

        /// <summary>
        /// Read requests carry only the device address, since the device returns the values. The
        /// order differs from SetParamSetting in one place: total over-discharge is queued before
        /// total over-charge.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Fifteen reads follow, matching the "/15" in this text.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var sobj = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sobj);
            var dobj = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(dobj);
            var tobj = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(tobj);
            var ttobj = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ttobj);
            var tsobj = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(tsobj);
            var gsobj = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(gsobj);
            var hobj = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(hobj);
            var fobj = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(fobj);
            var wsobj = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(wsobj);
            var ssobj = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ssobj);
            var csobj = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(csobj);
            var bsobj = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(bsobj);
            var hssobj = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(hssobj);
            var fhhssobj = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(fhhssobj);
            var cfghhssobj=ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cfghhssobj);
        }

        /// <summary>
        /// 读取协议序号
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x60;

            // An empty payload gives a frame holding just the address and the command byte.
            byte[] command = GenCommand(new byte[0], adr, cmd);

            sendPack.Command = command;

            sendPack.Cmd = cmd;

            return sendPack;
        }

        /// <summary>
        /// Returns a filled pack only for CAN or 485 with num above zero. Any other case returns a
        /// fresh SendPack with no Command, Cmd or PackCommand set.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x61;

            if(protocolType== ProtocolTypeEnum.CAN&&num>0)
            {
                List<ProtocolItem> protocolItems = new List<ProtocolItem>();
                // Skip and Take select a window of the list and stop quietly at its end, so num is
                // reset to the real count below. Example: a 10-item list with start 8 and num 5
                // gives 2 items, so num becomes 2.
                protocolItems = BmsInstance.CANProtocolList
                                 .Skip(start)
                                 .Take(num)
                                 .ToList();
                num = protocolItems.Count;
                // Payload layout: byte 0 is the language, byte 1 the list kind, byte 2 the item
                // count, then one serial per item. In the 10-item example this is 5 bytes: [lang,
                // 0, 2, serial8, serial9].
                byte[] data = new byte[num + 3];

                // ZH_CN maps to 0, and every other language maps to 1.
                data[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);

                // 0x00 marks the CAN list; the 485 branch sends 0x01 in this position.
                data[1] = 0x00;

                data[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = protocolItems[i].ProtocolSerial;
                }

                byte[] command = GenCommand(data, adr, cmd);

                sendPack.Command = command;

                sendPack.Cmd = cmd;

                // Keeps the raw payload next to the framed command, so the selected serials stay
                // available after the pack is built.
                sendPack.PackCommand = data;

                return sendPack;
            }
            else if(protocolType==ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> protocolItems = new List<ProtocolItem>();

                // Same windowing as the CAN branch, but taken from the 485 protocol list.
                protocolItems = BmsInstance.RS485ProtocolList
                                           .Skip(start)
                                           .Take(num)
                                           .ToList();
                num = protocolItems.Count;
                byte[] data = new byte[num + 3];

                data[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);

                data[1] = 0x01;

                data[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = protocolItems[i].ProtocolSerial;
                }

                byte[] command = GenCommand(data, adr, cmd);

                sendPack.Command = command;

                sendPack.Cmd = cmd;

                sendPack.PackCommand = data;

                return sendPack;
            }

            return sendPack;

        }

        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x64;

            byte[] command = GenCommand(new byte[0], adr, cmd);

            sendPack.Command = command;

            sendPack.Cmd = cmd;

            return sendPack;
        }

        public override SendPack GetSoldershtsStatus(byte adr)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0xFF;

            // Unlike the other queries, this one sends a single fixed payload byte with command
            // 0xFF.
            byte[] data = new byte[] { 0x05 };

            byte[] command = GenCommand(data, adr, cmd);

            sendPack.Command = command;

            sendPack.Cmd = cmd;

            return sendPack;
        }

        /// <summary>
        /// Takes the key text from the first config of the tenth SystemCfgs entry and sends at most
        /// 13 ASCII characters.
        /// </summary>
        public override SendPack SetCloudKey(BMS Instance)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x65;

            string cloudkey = Instance.SystemCfgs[9].Configs[0].SetStrValue;

            // Longer keys are cut to 13 characters so the bytes fit the 14-byte payload.
            if(cloudkey.Length>13)
            {
                cloudkey = cloudkey.Substring(0, 13);
            }

            // Byte 0 is the length field and bytes 1 to 13 hold the key. A shorter key leaves the
            // trailing bytes zero. Example: "ABC" gives [13, 'A', 'B', 'C', 0, ..., 0].
            byte[] data = new byte[14];

            // The length field is fixed at 13 whatever the key's actual length.
            data[0] = (byte)(13);

            // Encoding.ASCII replaces characters outside ASCII with '?', so each character becomes
            // exactly one byte and the copy never goes past byte 13.
            byte[] arrary = Encoding.ASCII.GetBytes(cloudkey);
            Array.Copy(arrary,0,data,1,arrary.Length);

            byte[] command = GenCommand(data, Instance.Adr, cmd);

            sendPack.Command = command;

            sendPack.Cmd = cmd;

            return sendPack;

        }

        public override SendPack GetCloudKey(byte adr)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0x66;

            byte[] command = GenCommand(new byte[0], adr, cmd);

            sendPack.Command = command;

            sendPack.Cmd = cmd;

            return sendPack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();

            byte cmd = 0xC6;

            byte[] command = GenCommand(new byte[0], adr, cmd);

            sendPack.Command = command;

            sendPack.Cmd = cmd;

            // This is the only pack in the file marked as polling; all the others leave IsPolling
            // unset.
            sendPack.IsPolling = true;

            return sendPack;
        }

        public override SendPack GetMCUInfo(byte adr)
        {
            SendPack sendPack = new SendPack();

            // Like the other plain queries, this sends an empty payload, so only the command byte
            // and address differ.
            byte cmd = 0x80;

            byte[] command = GenCommand(new byte[0], adr, cmd);

            sendPack.Command = command;

            sendPack.Cmd = cmd;

            return sendPack;
        }
    }
}
