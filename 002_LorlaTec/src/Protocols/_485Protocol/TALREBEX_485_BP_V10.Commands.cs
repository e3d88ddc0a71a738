/*
 * Builds the command packets this RS-485 protocol sends to a battery management unit and queues
 * them for transfer. SetParamSetting and GetParamSetting each resolve the shared TaskManager, set
 * BmsInstance.ReadStatu to a localized progress text starting at 0/15, and then enqueue fifteen
 * write or fifteen read packs in a fixed order through Transfer_Enqueue. The write builders take
 * the whole BmsInstance, while the read builders take only its address. The other methods each
 * wrap one command byte, an address and a payload with GenCommand into a SendPack, and store the
 * command byte in Cmd.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// TALREBEX_485_BP_V10
    /// </summary>
    public partial class TALREBEX_485_BP_V10 : RS485Protocal
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from BootStrapper on every call, and this local variable
            // has the same name as its type.
            var TaskManager = BootStrapper.Resolve<TaskManager>();
            // The 15 in this status text matches the number of packs enqueued below. If a setting
            // is added or removed, change both together.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(0/15)";
            // Each Set builder receives BmsInstance itself, so the values it writes are those held
            // in BmsInstance at the moment it is enqueued.
            var OpenProtocol1 = SetSingleOverChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol1);
            var OpenProtocol2 = SetSingleOverDisChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol2);
            var OpenProtocol3 = SetTotalOverChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol3);
            var OpenProtocol4 = SetTotalOverDisChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol4);
            var OpenProtocol5 = SetChargeOverCurrentParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol5);
            var OpenProtocol6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol6);
            var OpenProtocol7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol7);
            var OpenProtocol8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol8);
            var OpenProtocol9 = SetBatteryHighTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol9);
            var OpenProtocol10 = SetBatteryLowTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol10);
            var OpenProtocol11 = SetShortCircuitDelayParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol11);
            var OpenProtocol12 = SetEqualizationParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol12);
            var OpenProtocol13 = SetSingleHibernateParameter(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol13);
            var OpenProtocol14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol14);
            var OpenProtocol15 = SetAmbientTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(OpenProtocol15);
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        public override void GetParamSetting()
        {
            var TaskManager = BootStrapper.Resolve<TaskManager>();
            // As in SetParamSetting, the 0/15 counter matches the fifteen read packs queued below.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(0/15)";
            // Read builders need only the unit address; the payload that comes back is handled
            // outside this method.
            var CloseProtocol1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol1);
            var CloseProtocol2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol2);
            // Here total over-discharge is read before total over-charge, the reverse of their
            // order in SetParamSetting.
            var CloseProtocol3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol3);
            var CloseProtocol4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol4);
            var CloseProtocol5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol5);
            var CloseProtocol6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol6);
            var CloseProtocol7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol7);
            var CloseProtocol8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol8);
            var CloseProtocol9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol9);
            var CloseProtocol10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol10);
            var CloseProtocol11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol11);
            // This is the read counterpart of SetEqualizationParameters, although its name begins
            // with Get rather than Read.
            var CloseProtocol12 = GetEqualizationParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol12);
            var CloseProtocol13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol13);
            var CloseProtocol14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol14);
            var CloseProtocol15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(CloseProtocol15);
        }
        /// <summary>
        /// 读协议序列号
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var Content = new SendPack();
            byte cmd = 0x60;
            // The payload is empty, so the frame carries only the address and command 0x60.
            var Command = GenCommand(new byte[] { }, adr, cmd);
            Content.Command = Command;
            Content.Cmd = cmd;
            return Content;
        }
        /// <summary>
        /// 读协议名称
        /// 命令: 0x61
        /// 命令参数：LanguageType+ProtocolType+Num+Serial1+Serial2+Serial3+Serial4……
        /// LanguageType：0表示简体中文,1表示英文
        /// ProtocolType：0表示CAN,1表示485
        /// Num：查询的协议序列号个数
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            var Content = new SendPack();
            byte cmd = 0x61;
            // This branch runs only for CAN with a positive num. Any other case falls through to
            // the final else.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                var list = new List<ProtocolItem>();
                // If the Skip/Take window holds fewer than num items, num is cut to that count and
                // a short request is sent.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                // The payload holds a language byte, a protocol-type byte and a count, followed by
                // one serial per item. For example, with 12 CAN items, start 10 and num 5, Skip
                // leaves 2 items, so num becomes 2 and the payload is [lang, 0, 2, serial10,
                // serial11].
                var SerialDatas = new byte[num + 3];
                // ZH_CN maps to 0 and every other language maps to 1.
                SerialDatas[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                SerialDatas[1] = 0;
                // The count is stored in a single byte after num has been reduced to the real list
                // size.
                SerialDatas[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    SerialDatas[i + 3] = list[i].ProtocolSerial;
                }
                var Command = GenCommand(SerialDatas, adr, cmd);
                Content.Command = Command;
                Content.Cmd = cmd;
                // PackCommand keeps the raw payload as well as the framed Command produced by
                // GenCommand.
                Content.PackCommand = SerialDatas;
                return Content;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                var list = new List<ProtocolItem>();
                // This branch is the same as the CAN one, except that it reads RS485ProtocolList
                // and writes 1 as the protocol-type byte.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                var SerialDatas = new byte[num + 3];
                SerialDatas[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                SerialDatas[1] = 1;
                SerialDatas[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    SerialDatas[i + 3] = list[i].ProtocolSerial;
                }
                var Command = GenCommand(SerialDatas, adr, cmd);
                Content.Command = Command;
                Content.Cmd = cmd;
                Content.PackCommand = SerialDatas;
                return Content;
            }
            else
            {
                // When num is zero or negative, or the protocol type is neither CAN nor _485, the
                // caller gets a new SendPack with Command and Cmd left at their defaults instead
                // of null.
                return Content;
            }
        }
        /// <summary>
        /// 读软件版本信息
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            var Content = new SendPack();
            // Command 0xC6 has an empty payload, like 0x60.
            byte cmd = 0xC6;
            var Command = GenCommand(new byte[] { }, adr, cmd);
            Content.Command = Command;
            Content.Cmd = cmd;
            // In this file, only this pack sets IsPolling to true; every other pack leaves it at
            // its default.
            Content.IsPolling = true;
            return Content;
        }
    }
}
