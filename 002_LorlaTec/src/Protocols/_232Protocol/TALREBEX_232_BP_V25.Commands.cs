/*
 * Builds request packets for a battery management unit over RS232 and hands them to the shared
 * TaskManager queue. SetParamSetting and GetParamSetting each queue fifteen packets in a fixed
 * order, after setting a "(0/15)" progress text on BmsInstance.ReadStatu. The packet builders they
 * call take their values from BmsInstance or its Adr. The other methods each return one SendPack
 * whose Command comes from GenCommand with the target address and a command byte. That command
 * byte is also stored in Cmd.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V25 : RS232Protocal
    {
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from the container on each call. Packets are queued in
            // the order they are built, so the write order below is the order they reach the
            // queue.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The 15 in the progress text matches the fifteen packets queued below. Adding or
            // removing a packet means changing this count as well.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(0/{15})";
            var spack_1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_1);
            var spack_2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_2);
            var spack_3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_3);
            var spack_4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_4);
            var spack_5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_5);
            var spack_6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_6);
            var spack_7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_7);
            var spack_8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(spack_8);
            var spack_9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_9);
            var spack_10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_10);
            var spack_11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_11);
            var spack_12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_12);
            var spack_13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(spack_13);
            var spack_14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_14);
            var spack_15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(spack_15);
        }

        public override void GetParamSetting()
        {
            // The read order matches the write order in SetParamSetting except for spack_3 and
            // spack_4. Here total over-discharge is queued before total over-charge.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The denominator 15 matches the fifteen read packets queued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(0/{15})";
            var spack_1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_1);
            var spack_2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_2);
            var spack_3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_3);
            var spack_4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_4);
            var spack_5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_5);
            var spack_6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_6);
            var spack_7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_7);
            var spack_8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_8);
            var spack_9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_9);
            var spack_10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_10);
            var spack_11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_11);
            var spack_12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_12);
            var spack_13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_13);
            var spack_14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_14);
            var spack_15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(spack_15);
        }

        /// <summary>
        /// Sends command 0x60 with no payload, so the frame carries only the address and the
        /// command byte.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte slugline = 0x60;
            byte[] cmd = GenCommand(new byte[0], adr, slugline);
            sendpack.Command = cmd;
            sendpack.Cmd = slugline;
            return sendpack;
        }

        /// <summary>
        /// Asks for protocol names for a slice of the CAN or RS485 protocol list. Any other
        /// protocol type, or num of zero or less, returns a SendPack with no Command or Cmd set.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendpack = new SendPack();
            byte slugline = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // Skip and Take do not fail on a short list; num is cut to the items that remain
                // after start.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                // The payload is three header bytes followed by one serial per item. For example,
                // with start 2, num 5 and a four-item list, Skip leaves two items, num becomes 2
                // and data is 5 bytes long.
                byte[] data = new byte[3 + num];
                // Byte 0 is 0 for ZH_CN and 1 for any other language.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // Byte 1 tells the lists apart: 0 for CAN here, 1 in the RS485 branch.
                data[1] = (byte)0;
                // Byte 2 is the trimmed count, not the num the caller asked for.
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = list[i].ProtocolSerial;
                }

                byte[] cmd = GenCommand(data, adr, slugline);
                sendpack.Command = cmd;
                sendpack.Cmd = slugline;
                // PackCommand keeps the bare payload, separate from the Command bytes that
                // GenCommand returns.
                sendpack.PackCommand = data;
                return sendpack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                byte[] data = new byte[3 + num];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = (byte)1;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = list[i].ProtocolSerial;
                }

                byte[] cmd = GenCommand(data, adr, slugline);
                sendpack.Command = cmd;
                sendpack.Cmd = slugline;
                sendpack.PackCommand = data;
                return sendpack;
            }
            // Reached when neither branch applies, and returns an empty SendPack.
            return sendpack;
        }

        /// <summary>
        /// Command 0x64 with an empty payload. Only the address varies between calls.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte slugline = 0x64;
            byte[] cmd = GenCommand(new byte[0], adr, slugline);
            sendpack.Command = cmd;
            sendpack.Cmd = slugline;
            return sendpack;
        }

        /// <summary>
        /// Command 0xC6 with an empty payload.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte slugline = 0xC6;
            byte[] cmd = GenCommand(new byte[0], adr, slugline);
            sendpack.Command = cmd;
            sendpack.Cmd = slugline;
            // This is the only builder in this file that marks its packet as polling.
            sendpack.IsPolling = true;
            return sendpack;
        }
    }
}
