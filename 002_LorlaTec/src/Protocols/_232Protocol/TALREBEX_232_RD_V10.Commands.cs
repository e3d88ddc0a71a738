/*
 * Builds the request packets this RS-232 protocol sends to a BMS and queues the full settings
 * write and read batches. SetParamSetting and GetParamSetting each resolve the TaskManager, reset
 * BmsInstance.ReadStatu to a zero-of-sixteen progress text, then enqueue sixteen packets in a
 * fixed order. SetMileage and GetMileage close those batches. Each builder here wraps a payload,
 * which may be empty, with GenCommand using the device address and a CommandEnum code. It returns
 * the framed bytes in Command and the bare code in Cmd.
 */
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using System.Collections.Generic;
using System.Linq;
using LorlaTec.Abstract;
namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RD_V10:RS232Protocal
    {
        public override void SetParamSetting()
        {
            // The queue is resolved from the service container on every call rather than kept in a
            // field.
            TaskManager TaskManager = Service.BootStrapper.Resolve<TaskManager>();

            // The "(0/16)" suffix matches the sixteen packets enqueued below; this method only
            // sets the starting text and never advances the count itself.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/16)";//"写入中"
            // Each write packet is built from the edited values held in BmsInstance just before it
            // is enqueued. If a builder throws, for example SetMileage on unparsable text, the
            // packets already queued stay queued and the rest of the batch is not sent.
            SendPack replypack = SetSingleOverChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack);//任务入队

            SendPack replypack1 = SetSingleOverDisChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack1);//任务入队

            SendPack replypack2 = SetTotalOverChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack2);//任务入队

            SendPack replypack3 = SetTotalOverDisChargeParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack3);//任务入队

            SendPack replypack4 = SetChargeOverCurrentParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack4);//任务入队

            SendPack replypack5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack5);//任务入队

            SendPack replypack6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack6);//任务入队

            SendPack replypack7 = SetFullParametersAndBatteryAlarm(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack7);//任务入队

            SendPack replypack8 = SetBatteryHighTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack8);//任务入队

            SendPack replypack9 = SetBatteryLowTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack9);//任务入队

            SendPack replypack10 = SetShortCircuitDelayParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack10);//任务入队

            SendPack replypack11 = SetEqualizationParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack11);//任务入队

            SendPack replypack12 = SetSingleHibernateParameter(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack12);//任务入队

            SendPack replypack13 = SetMOSFETHighTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack13);//任务入队

            SendPack replypack14 = SetAmbientTemperatureParameters(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack14);//任务入队

            // Mileage is the sixteenth and last write, so its fixed-point values are queued after
            // all the protection and equalization settings.
            SendPack replypack15 = SetMileage(BmsInstance);
            TaskManager.Transfer_Enqueue(replypack15);//任务入队
        }

        public override void GetParamSetting()
        {
            TaskManager TaskManager = Service.BootStrapper.Resolve<TaskManager>();


            // Same sixteen-step progress text as the write batch, but using the reading resource
            // key.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/16)";//"读取中"
            SendPack sendpack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack);//任务入队

            SendPack sendpack1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack1);//任务入队

            // Unlike the write batch, the total over-discharge read is queued before the total
            // over-charge read.
            SendPack sendpack2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack2);//任务入队

            SendPack sendpack3 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack3);//任务入队


            SendPack sendpack4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack4);//任务入队

            SendPack sendpack5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack5);//任务入队

            SendPack sendpack6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack6);//任务入队


            SendPack sendpack7 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack7);//任务入队


            SendPack sendpack8 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack8);//任务入队


            SendPack sendpack9 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack9);//任务入队

            SendPack sendpack10 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack10);//任务入队



            SendPack sendpack11 = GetEqualizationParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack11);//任务入队


            SendPack sendpack12 = ReadSingleHibernateParameter(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack12);//任务入队


            SendPack sendpack13 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack13);//任务入队

            SendPack sendpack14 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(sendpack14);//任务入队

            SendPack sendpack15 = GetMileage(BmsInstance.Adr);
            // The mileage read closes the batch, mirroring SetMileage at the end of
            // SetParamSetting.
            TaskManager.Transfer_Enqueue(sendpack15);//任务入队
        }

        /// <summary>
        /// Asks for the protocol serial list; the request carries no payload, only the address and
        /// code 0x60.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack retpack = new SendPack();

            var cmd = CommandEnum.READ_CAN_ALL_PROTOCOL;
            var retCmd = GenCommand(new byte[0], adr, cmd);
            retpack.Command = retCmd;
            retpack.Cmd = cmd;
            return retpack;
        }

        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack retpack = new SendPack();
            var cmd = CommandEnum.READ_PROTOCOL;
            // Only CANBUS and _485 with a positive num build a request. Any other type, or a num
            // of zero or less, falls through and returns a SendPack with no Command or Cmd set.
            if (protocolType == ProtocolTypeEnum.CANBUS && num > 0)
            {
                List<ProtocolItem> items = new List<ProtocolItem>();
                // If fewer than num items remain after skipping start, num is cut to those taken.
                items = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = items.Count;
                // The payload is a language flag, the protocol type, the count, then one serial
                // byte per item. Example: with four CAN items, start 2 and num 3 take indexes 2
                // and 3, so num becomes 2 and the payload is five bytes: flag, CANBUS, 2, serial2,
                // serial3.
                byte[] retArr = new byte[num + 3];
                // Only ZH_CN sends 0; every other language value sends 1.
                retArr[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                retArr[1] = (byte)ProtocolTypeEnum.CANBUS;
                retArr[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    retArr[i + 3] = items[i].ProtocolSerial;
                }
                var retCmd = GenCommand(retArr, adr, cmd);
                retpack.Command = retCmd;
                retpack.Cmd = cmd;
                // PackCommand keeps the raw payload beside the framed Command, which no other
                // builder here does.
                retpack.PackCommand = retArr;
                return retpack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> items = new List<ProtocolItem>();
                // Same layout as the CANBUS branch, drawn from RS485ProtocolList and tagged with
                // the _485 type byte.
                items = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = items.Count;
                byte[] retArr = new byte[num + 3];
                retArr[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                retArr[1] = (byte)ProtocolTypeEnum._485;
                retArr[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    retArr[i + 3] = items[i].ProtocolSerial;
                }
                var retCmd = GenCommand(retArr, adr, cmd);
                retpack.Command = retCmd;
                retpack.Cmd = cmd;
                retpack.PackCommand = retArr;
                return retpack;
            }
            // Reached only when neither branch applied, so the caller gets an empty packet.
            return retpack;
        }

        /// <summary>
        /// Writes the three values of BmsCfgs[4] plus its enable switch as a seven-byte payload;
        /// indexes 4 and 0 to 2 must exist, or the indexer throws before any packet is built.
        /// </summary>
        public override SendPack SetMileage(BMS Instance)
        {
            SendPack retpack = new SendPack();
            var cmd = CommandEnum.SET_MILEAGE;
            byte[] retArr = new byte[7];
            // The first byte is the enable flag: 1 when the config group is enabled, otherwise 0.
            retArr[0] = (byte)(Instance.BmsCfgs[4].IsEnable ? 1 : 0);
            // Each value is parsed from its NewValue text, scaled by ten, truncated to int and
            // split into a high byte then a low byte. For example, "12.5" becomes 125 and is sent
            // as 0x00 0x7D, while "300" becomes 3000 and is sent as 0x0B 0xB8. Only the low 16
            // bits of the scaled value reach the payload.
            retArr[1] = (byte)(((int)(double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue) * 10)) >> 8);
            retArr[2] = (byte)((int)(double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue) * 10));
            // The second value uses the same tenths encoding in bytes 3 and 4.
            retArr[3] = (byte)(((int)(double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue) * 10)) >> 8);
            retArr[4] = (byte)((int)(double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue) * 10));
            // The third value uses the same tenths encoding in bytes 5 and 6.
            retArr[5] = (byte)(((int)(double.Parse(Instance.BmsCfgs[4].Configs[2].NewValue) * 10)) >> 8);
            retArr[6] = (byte)((int)(double.Parse(Instance.BmsCfgs[4].Configs[2].NewValue) * 10));
            var retCmd = GenCommand(retArr, Instance.Adr, cmd);
            retpack.Command = retCmd;
            retpack.Cmd = cmd;
            return retpack;

        }

        /// <summary>
        /// Reads back the mileage settings with an empty payload and code 0xF1.
        /// </summary>
        public override SendPack GetMileage(byte adr)
        {
            SendPack retpack = new SendPack();
            var cmd = CommandEnum.GET_MILEAGE;
            var retCmd = GenCommand(new byte[0], adr, cmd);
            retpack.Command = retCmd;
            retpack.Cmd = cmd;
            return retpack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack retpack = new SendPack();
            var cmd = CommandEnum.PACE_SOFTWARE_VERSION_INFORMATION;
            var retCmd = GenCommand(new byte[0], adr, cmd);
            retpack.Command = retCmd;
            retpack.Cmd = cmd;
            // This is the only request built in this file that sets IsPolling.
            retpack.IsPolling = true;
            return retpack;
        }

        /// <summary>
        /// Command codes of the requests built here: 0x60/0x61 as the protocol list and name replies AnalyseData
        /// decodes, 0xF0/0xF1 as the last write/read of the settings (the 0xF1 reply holds the BmsCfgs[4] values
        /// SetMileage sends), 0xC6 as the version reply.
        /// </summary>
        public static class CommandEnum
        {
            public const byte READ_CAN_ALL_PROTOCOL = 0x60;
            public const byte READ_PROTOCOL = 0x61;
            public const byte SET_MILEAGE = 0xF0;
            public const byte GET_MILEAGE = 0xF1;
            public const byte PACE_SOFTWARE_VERSION_INFORMATION = 0xC6;
        }
    }
}
