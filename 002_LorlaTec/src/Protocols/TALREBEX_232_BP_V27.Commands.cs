/*
 * Builds request frames for a battery management unit over a serial link, and queues the full set
 * of protection-parameter writes or reads in one call. SetParamSetting and GetParamSetting resolve
 * the TaskManager and set the shared BmsInstance.ReadStatu progress text. They then enqueue one
 * SendPack per parameter group, fifteen in all, in the order listed. The single-command builders
 * wrap a payload with GenCommand(payload, address, command) into SendPack.Command and record the
 * command byte in Cmd so the packet can be identified later. Most of them send an empty payload,
 * so the frame carries only the address and command.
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
using System.Text;

namespace LorlaTec.Protocols
{
    /// <summary>
    /// TALREBEX_232_BP-V27
    /// </summary>
    public partial class TALREBEX_232_BP_V27 : RS232Protocal
    {
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from BootStrapper on every call, and the packs below are
            // handed to its Transfer_Enqueue one by one.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            // The status starts at 0 of 15, matching the fifteen packs enqueued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each Set builder receives the whole BMS instance to read the values being written,
            // whereas the Read builders in GetParamSetting need only the address.
            SendPack command0 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command0);
            SendPack command1 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command1);
            SendPack command2 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command2);
            SendPack command3 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command3);
            SendPack command4 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command4);
            SendPack command5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(command5);
            SendPack command6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(command6);
            SendPack command7 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(command7);
            SendPack command8 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command8);
            SendPack command9 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command9);
            SendPack command10 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command10);
            SendPack command11 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command11);
            SendPack command12 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(command12);
            SendPack command13 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command13);
            // Variable naming jumps from command13 to command15 with no pack in between, so this
            // is the fifteenth and last write.
            SendPack command15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(command15);
        }

        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            // Same 0 of 15 progress text as the write path, with "Reading" in place of "Writing".
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack command0 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command0);
            SendPack command1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command1);
            // Total over-discharge is read before total over-charge here, the reverse of the order
            // they are written in SetParamSetting.
            SendPack command2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command2);
            SendPack command3 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command3);
            SendPack command4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command4);
            SendPack command5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command5);
            SendPack command6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command6);
            SendPack command7 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command7);
            SendPack command8 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command8);
            SendPack command9 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command9);
            SendPack command10 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command10);
            SendPack command11 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command11);
            SendPack command12 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command12);
            SendPack command13 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command13);
            SendPack command15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(command15);
        }

        /// <summary>
        /// [0x60]获取产品序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Payload is empty, so the frame carries only adr and command 0x60.
            SendPack packet = new SendPack();
            byte command = 0x60;

            byte[] data = GenCommand(new byte[0], adr, command);
            packet.Command = data;
            packet.Cmd = command;
            return packet;
        }

        /// <summary>
        /// [0x61]获取协议项名称
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // If neither branch below is taken (another protocol type, or num of zero or less),
            // this empty SendPack is returned with Command and Cmd left unset.
            SendPack packet = new SendPack();
            byte command = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN_V2P0 && num > 0)
            {
                var CANProtocolList = new List<ProtocolItem>();
                // ToList makes a separate copy, so the Skip and Take below leave
                // BmsInstance.CANProtocolList unchanged.
                CANProtocolList = BmsInstance.CANProtocolList.ToList();
                // Take returns fewer items when start + num runs past the end of CANProtocolList,
                // and num is then cut to that count.
                CANProtocolList = CANProtocolList.Skip(start).Take(num).ToList();
                num = CANProtocolList.Count;
                // Payload layout is language byte, bus byte, count byte, then one ProtocolSerial
                // per item. For example, start 10 and num 5 on a 12-item list leave 2 items,
                // giving a 5-byte request.
                var request = new byte[num + 3];
                // ZH_CN is sent as 0, and every other language as 1.
                request[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
                request[1] = 0;  // CAN
                request[2] = (byte)num; // Number of pids
                for (int i = 0; i < num; i++)
                {
                    request[i + 3] = CANProtocolList[i].ProtocolSerial;
                }

                var data = GenCommand(request, adr, command);
                packet.Command = data;
                packet.Cmd = command;
                // PackCommand keeps the unframed request next to the framed Command.
                packet.PackCommand = request;
                return packet;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                var RS485ProtocolList = new List<ProtocolItem>();
                // Same copy-then-slice as the CAN branch, but over RS485ProtocolList, and with bus
                // byte 1.
                RS485ProtocolList = BmsInstance.RS485ProtocolList.ToList();
                // The same applies here: num is cut to the items taken from RS485ProtocolList.
                RS485ProtocolList = RS485ProtocolList.Skip(start).Take(num).ToList();
                num = RS485ProtocolList.Count;
                var request = new byte[num + 3];
                request[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
                request[1] = 1;  // 485
                request[2] = (byte)num; // Number of pids
                for (int i = 0; i < num; i++)
                {
                    request[i + 3] = RS485ProtocolList[i].ProtocolSerial;
                }

                var data = GenCommand(request, adr, command);
                packet.Command = data;
                packet.Cmd = command;
                packet.PackCommand = request;
                return packet;
            }

            return packet;
        }

        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack packet = new SendPack();
            // Command 0x64 with an empty payload, framed like GetProtocolSerials.
            byte command = 0x64;

            byte[] data = GenCommand(new byte[0], adr, command);
            packet.Command = data;
            packet.Cmd = command;
            return packet;
        }

        #region -- [0x65] 请求/设置 Cloud key
        public override SendPack SetCloudKey(BMS Instance)
        {
            SendPack packet = new SendPack();

            byte command = 0x65;
            // The key is taken from the first config of the tenth SystemCfgs entry and cast to
            // string; a null value would throw at the Length check.
            var cloudkey = (string)Instance.SystemCfgs[9].Configs[0].SetStrValue;
            // Keys longer than 13 characters are cut to their first 13, so they fit the fixed
            // payload.
            if (cloudkey.Length > 13)
            {
                cloudkey = cloudkey.Substring(0, 13);
            }
            // The payload is always 14 bytes: a length byte fixed at 0x0D, then the key. A shorter
            // key such as "ABC" fills bytes 1 to 3 and leaves bytes 4 to 13 as zero.
            var request = new byte[14];

            request[0] = 0x0D;//长度
            // Encoding.ASCII writes one byte per character, replacing non-ASCII characters with
            // '?', so the copy never exceeds the 13 bytes reserved after the length byte.
            byte[] bytesCloudkey = Encoding.ASCII.GetBytes(cloudkey);
            Array.Copy(bytesCloudkey, 0, request, 1, bytesCloudkey.Length);

            byte[] data = GenCommand(request, Instance.Adr, command);
            packet.Command = data;
            packet.Cmd = command;
            return packet;
        }

        public override SendPack GetCloudKey(byte adr)
        {
            SendPack packet = new SendPack();
            // Reading the key uses command 0x66, one above the 0x65 used to set it, with no
            // payload.
            byte command = 0x66;

            byte[] data = GenCommand(new byte[0], adr, command);
            packet.Command = data;
            packet.Cmd = command;
            return packet;
        }
        #endregion

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack packet = new SendPack();
            // Command 0xC6 with an empty payload.
            byte command = 0xC6;
            var request = new byte[0];

            byte[] data = GenCommand(request, adr, command);
            packet.Command = data;
            packet.Cmd = command;
            // In this file, only this builder marks its packet with IsPolling.
            packet.IsPolling = true;
            return packet;
        }

        public override SendPack GetMCUInfo(byte adr)
        {
            SendPack packet = new SendPack();
            // Command 0x80 with an empty payload; unlike the 0xC6 request, IsPolling is left
            // unset.
            byte command = 0x80;
            var request = new byte[0];

            byte[] data = GenCommand(request, adr, command);
            packet.Command = data;
            packet.Cmd = command;
            return packet;
        }
    }
}
