/*
 * Builds outgoing request packets for a battery management unit on a serial link. Two batch
 * methods queue fifteen parameter write or read packets, in a fixed order, on the shared
 * TaskManager. The single-command methods each return a SendPack. Every packet comes from
 * GenCommand, which frames a payload with a device address and a command byte. The SendPack keeps
 * both the framed bytes and the command byte. The payloads for commands 0xF1, 0xF3 and 0xF5 come
 * from system config values. Those for the 0x61 protocol-list request come from a slice of the
 * instance's protocol lists.
 */
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;

using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT050_GJ_UART_HS001_V12 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Each Set… helper turns the current BmsInstance values into one write packet, and the
        /// packet is queued at once, so queue order matches the order of the calls below. Adding or
        /// removing a group means keeping the "/15" count in the status text in step.
        /// </summary>
        public override void SetParamSetting()
        {
            // Resolved from the container rather than held in a field, so every packet from this
            // method lands in the same shared TaskManager queue.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Status text starts at zero of fifteen before any packet is queued. It is a localized
            // word plus a fixed suffix.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            var s_setsinglovoltp = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_setsinglovoltp);
            var s_setsinglovoltn = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_setsinglovoltn);
            var s_settotalovoltp = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_settotalovoltp);
            var s_settotalovoltn = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_settotalovoltn);
            var s_setovercurrentp = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_setovercurrentp);
            var s_setovercurrentn = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_setovercurrentn);
            var s_setovercurrentn2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_setovercurrentn2);
            var s_setlowecutoffvolt = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(s_setlowecutoffvolt);
            var s_sethighecutoffvolt = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_sethighecutoffvolt);
            var s_OT = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_OT);
            var s_sethighstrafullcut = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_sethighstrafullcut);
            var s_OP = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_OP);
            var s_ot = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(s_ot);
            var s_op = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_op);
            var s_ocif = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s_ocif);
        }

        /// <summary>
        /// Read requests need only the device address, not the stored values, so each helper takes
        /// BmsInstance.Adr. Total over-discharge is queued before total over-charge here, the
        /// reverse of the write order above.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Same "(0/15)" start as the write batch, matching the fifteen read packets queued
            // below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var s_setsinglovolt = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setsinglovolt);
            var s_setsinglovolt2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setsinglovolt2);
            var s_settotalovolt = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_settotalovolt);
            var s_setsingletotalovolt2 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setsingletotalovolt2);
            var s_setovercurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setovercurrent);
            var s_setovercurrent2 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setovercurrent2);
            var s_setovercurrent3 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setovercurrent3);
            var s_setlowecut = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setlowecut);
            var s_sethighecutoff = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_sethighecutoff);
            var s_sethighecutoff2 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_sethighecutoff2);
            var s_sethighstra = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_sethighstra);
            var s_sethigstrafullcut = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_sethigstrafullcut);
            var s_setop = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setop);
            var s_setot = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_setot);
            var s_ocif = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(s_ocif);
        }

        /// <summary>
        /// Sent with an empty payload, so the frame carries only the address and command byte. 0xF2
        /// and 0xF4 build their packets the same way.
        /// </summary>
        public override object C_0xF0H(object data)
        {
            var result = new SendPack();
            byte cmd = 0xF0;
            byte[] s_cmd_p1 = GenCommand(new byte[] { }, BmsInstance.Adr, cmd);
            result.Command = s_cmd_p1;
            result.Cmd = cmd;
            return result;
        }

        public override object C_0xF1H(object data)
        {
            var result = new SendPack();
            byte cmd = 0xF1;
            // Payload is the cell compensation value's bytes followed by the resistance setting
            // scaled by 1000. For example, a resistance SetValue of 3 is encoded as 3000. The byte
            // layout of each part is whatever Int2ByteArray produces.
            var sendData = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue1Cell").SetValue).Concat(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue1Resistance").SetValue * 1000)).ToArray();
            var s_cmd_p1 = GenCommand(sendData, BmsInstance.Adr, cmd);
            result.Command = s_cmd_p1;
            result.Cmd = cmd;
            return result;
        }

        /// <summary>
        /// Even-numbered commands in this 0xF0–0xF5 group carry no data. The odd ones that follow
        /// each send one numbered compensation slot from config.
        /// </summary>
        public override object C_0xF2H(object data)
        {
            var result = new SendPack();
            byte cmd = 0xF2;
            byte[] s_cmd_p1 = GenCommand(new byte[] { }, BmsInstance.Adr, cmd);
            result.Command = s_cmd_p1;
            result.Cmd = cmd;
            return result;
        }

        public override object C_0xF3H(object data)
        {
            var result = new SendPack();
            byte cmd = 0xF3;
            // Same layout as 0xF1 but reads the slot 2 config keys, so the two commands differ
            // only in command byte and config keys.
            var sendData = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue2Cell").SetValue).Concat(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue2Resistance").SetValue * 1000)).ToArray();
            var s_cmd_p1 = GenCommand(sendData, BmsInstance.Adr, cmd);
            result.Command = s_cmd_p1;
            result.Cmd = cmd;
            return result;
        }

        public override object C_0xF4H(object data)
        {
            var result = new SendPack();
            byte cmd = 0xF4;
            byte[] s_cmd_p1 = GenCommand(new byte[] { }, BmsInstance.Adr, cmd);
            result.Command = s_cmd_p1;
            result.Cmd = cmd;
            return result;
        }

        public override object C_0xF5H(object data)
        {
            var result = new SendPack();
            byte cmd = 0xF5;
            // Slot 3 counterpart of the 0xF1 and 0xF3 payloads, built the same way with the
            // resistance multiplied by 1000.
            var sendData = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue3Cell").SetValue).Concat(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue3Resistance").SetValue * 1000)).ToArray();
            byte[] s_cmd_p1 = GenCommand(sendData, BmsInstance.Adr, cmd);
            result.Command = s_cmd_p1;
            result.Cmd = cmd;
            return result;
        }

        /// <summary>
        /// Uses the adr argument rather than BmsInstance.Adr, so the caller chooses which device is
        /// asked.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var result = new SendPack();
            byte cmd = 0x60;
            byte[] s_cmd_p1 = GenCommand(new byte[] { }, adr, cmd);
            result.Command = s_cmd_p1;
            result.Cmd = cmd;
            return result;
        }

        /// <summary>
        /// Payload layout is: byte 0 language, byte 1 protocol type, byte 2 item count, then one
        /// protocol serial byte per item. For example, start 4 and num 10 over an 8-item list gives
        /// 4 items, so num becomes 4 and the payload is 7 bytes.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            var result = new SendPack();

            byte cmd = 0x61;
            // The _232 branch takes its items from CANProtocolList, while the _485 branch uses
            // RS485ProtocolList.
            if (protocolType == ProtocolTypeEnum._232 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // When fewer than start + num items are listed, num is cut to the items taken.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                // When start is at or past the end of the list, num becomes 0 and the payload is
                // only the three header bytes.
                var protocolSerials = new byte[num + 3];
                //语言 0 中文 1 english
                protocolSerials[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
                protocolSerials[1] = (byte)ProtocolTypeEnum._232;
                // Written after num was reduced to the items actually taken, so the count byte
                // always matches the serial bytes that follow.
                protocolSerials[2] = (byte)(num);
                for (var i = 0; i < num; i++)
                {
                    protocolSerials[i + 3] = list[i].ProtocolSerial;
                }
                byte[] s_cmd_p1 = GenCommand(protocolSerials, adr, cmd);
                result.Command = s_cmd_p1;
                result.Cmd = cmd;
                // PackCommand keeps the unframed payload alongside the framed Command, so the
                // payload can be read back without undoing GenCommand's framing.
                result.PackCommand = protocolSerials;
                return result;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // When fewer than start + num items are listed, num is cut to the items taken.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                var protocolSerials = new byte[num + 3];
                //语言 0 中文 1 english
                protocolSerials[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
                protocolSerials[1] = (byte)ProtocolTypeEnum._485;
                protocolSerials[2] = (byte)(num);
                for (var i = 0; i < num; i++)
                {
                    protocolSerials[i + 3] = list[i].ProtocolSerial;
                }
                byte[] s_cmd_p1 = GenCommand(protocolSerials, adr, cmd);
                result.Command = s_cmd_p1;
                result.Cmd = cmd;
                result.PackCommand = protocolSerials;
                return result;
            }
            else
            {
                // A num of zero or less, or any other protocol type, returns a SendPack with no
                // Command set and Cmd left at its default.
                return result;
            }
        }

        /// <summary>
        /// Returns null rather than a SendPack, so callers of this method get no packet for this
        /// protocol.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
    }
}
