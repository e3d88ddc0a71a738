/*
 * Builds the RS-485 request packets for a battery management unit in this protocol version, and
 * works on the shared BmsInstance for its address, its protocol lists and its ReadStatu text. The
 * two parameter methods each resolve the TaskManager and enqueue a fixed series of fifteen write
 * or read commands in a set order. The other methods return a single SendPack. Each of those packs
 * holds the bytes framed by GenCommand in Command and the function byte in Cmd. GetSummaryData
 * reuses the mileage request instead of building its own.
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
    /// HS柜体版1.2协议
    /// </summary>
    public partial class TALREBEX_485_QY_V12 : RS485Protocal
    {
        /// <summary>
        /// Each Set helper builds its write command from the values currently held in BmsInstance,
        /// so those values must be filled in before this call. The commands go into the transfer
        /// queue in the order written here.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager instance = BootStrapper.Resolve<TaskManager>();
            // The progress text starts at 0/15 because fifteen write commands are enqueued below.
            // Adding or removing a command leaves this total out of step unless it is changed too.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(0/15)";
            var cmdOV = SetSingleOverChargeParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdOV);

            var cmdUV = SetSingleOverDisChargeParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdUV);
            var cmdTOV = SetTotalOverChargeParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdTOV);
            var cmdTUV = SetTotalOverDisChargeParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdTUV);
            var cmdCOC = SetChargeOverCurrentParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdCOC);
            var cmdDC1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            instance.Transfer_Enqueue(cmdDC1);
            var cmdDC2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            instance.Transfer_Enqueue(cmdDC2);
            var cmdSoc = SetFullParametersAndBatteryAlarm(BmsInstance);
            instance.Transfer_Enqueue(cmdSoc);
            var cmdCOT = SetBatteryHighTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdCOT);
            var cmdTUT = SetBatteryLowTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdTUT);
            var cmdSCD = SetShortCircuitDelayParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdSCD);
            var cmdEQ = SetEqualizationParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdEQ);
            var cmdHibernate = SetSingleHibernateParameter(BmsInstance);
            instance.Transfer_Enqueue(cmdHibernate);
            var cmdMosT = SetMOSFETHighTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdMosT);
            var cmdAT = SetAmbientTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(cmdAT);
        }

        /// <summary>
        /// Mirrors SetParamSetting with fifteen read commands that need only the unit address. Note
        /// that the total-undervoltage read is queued before the total-overvoltage read, which is
        /// the reverse of the write order.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager instance = BootStrapper.Resolve<TaskManager>();
            // The total of fifteen matches the number of read commands enqueued in this method.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(0/15)";
            #region 5.1读协议参数指令
            var cmdOV = ReadSingleOverChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdOV);
            var cmdUV = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdUV);
            var cmdTUV = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdTUV);
            var cmdTOV = ReadTotalOverChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdTOV);
            var cmdCOC = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdCOC);
            var cmdDC1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdDC1);
            var cmdDC2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdDC2);
            var cmdSOC = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdSOC);
            var cmdCOT = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdCOT);
            var cmdTUT = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdTUT);
            var cmdSCD = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdSCD);
            var cmdEQ = GetEqualizationParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdEQ);
            var cmdHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdHibernate);
            var cmdMosT = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdMosT);
            var cmdAT = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(cmdAT);
            #endregion
        }

        /// <summary>
        /// Function 0x60 carries an empty payload, so the frame holds only the address and the
        /// command.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x60;
            byte[] bytes = GenCommand(new byte[0], adr, cmd);
            pack.Command = bytes;
            pack.Cmd = cmd;              
            return pack;
        }

        /// <summary>
        /// The payload is [language flag, protocol kind, count, serial...]. For example, with
        /// start=2 and num=5 on a four-item list, Take returns the items at indexes 2 and 3, so num
        /// becomes 2 and the payload is [lang, kind, 2, s2, s3].
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> items = new List<ProtocolItem>();
                //循环取出所有的项目
                items = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // num is replaced by the number of items actually taken, so the array length and
                // the count byte match the serials written. If start is past the end of the list,
                // num becomes 0 and a three-byte payload with a count of 0 is still framed.
                num = items.Count;
                byte[] list = new byte[num + 3]; //len = num + 3 
                // ZH_CN maps to 0 and every other language maps to 1.
                list[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                list[1] = 0;  //CAN协议
                list[2] = (byte)num;  //CAN协议总长度
                // Reads items[i] for every i below num; num was cut to the items Take returned.
                for (int i = 0; i < num; i++)
                {
                    list[i + 3] = items[i].ProtocolSerial;
                }
                //发送指令
                byte[] bytes = GenCommand(list, adr, cmd);
                pack.Command = bytes;
                pack.Cmd = cmd;
                // PackCommand keeps the unframed payload next to the framed Command.
                pack.PackCommand = list;

                return pack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> items = new List<ProtocolItem>();
                //循环取出所有的项目
                items = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = items.Count;
                // The same layout as the CAN branch, but built from RS485ProtocolList and with the
                // kind byte set to 1.
                byte[] list = new byte[num + 3]; //len = num + 3 
                list[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                list[1] = 1;  //485协议
                list[2] = (byte)num;  //485协议总长度
                // As in the CAN branch, num was cut to the items taken.
                for (int i = 0; i < num; i++)
                {
                    list[i + 3] = items[i].ProtocolSerial;
                }
                //发送指令
                byte[] bytes = GenCommand(list, adr, cmd);
                pack.Command = bytes;
                pack.Cmd = cmd;
                pack.PackCommand = list;

                return pack;
            }
            // Reached for any other protocol type, or when num is 0 or negative. The pack is
            // returned without Command, Cmd or PackCommand being set here.
            return pack;
        }

        public override SendPack GetMileage(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x43;
            // Any address above 1 is clamped to 1, so 0 and 1 pass through unchanged. For example,
            // adr 5 is sent as address 1.
            if (adr > 1) { adr = 1; }
            byte[] bytes = GenCommand(new byte[0], adr, cmd);
            pack.Command = bytes;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData, asked with
        /// this protocol's 0x43 request.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            // Because it delegates to GetMileage, this request also gets the address clamp to 1.
            return GetMileage(adr);
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xC6;
            byte[] bytes = GenCommand(new byte[0], adr, cmd);
            pack.Command = bytes;
            pack.Cmd = cmd;
            // Among the packs built in this file, only this 0xC6 request sets IsPolling.
            pack.IsPolling = true;
            return pack;
        }
    }
}
