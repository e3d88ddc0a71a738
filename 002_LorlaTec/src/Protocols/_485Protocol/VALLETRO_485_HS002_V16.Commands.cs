/*
 * Builds request frames for a battery management system (BMS) on RS-485. Each method packs a
 * payload, wraps it with GenCommand for a BMS address and a command byte, and returns a SendPack
 * holding both the frame and that command code. SetParamSetting and GetParamSetting do not return
 * frames; they queue fifteen write or read frames on the shared TaskManager and set a progress
 * text on BmsInstance. The heating write turns temperature settings from SystemCfgs into
 * big-endian tenths of a kelvin, and protocol name requests turn a slice of a protocol list held
 * on BmsInstance into a payload of serial numbers.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Enums;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;
using Setting = LorlaTec.Model.Setting;
namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V16 : RS485Protocal
    {
        /// <summary>
        /// 成组设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // The frames are queued on this one TaskManager in the order written below, each built
            // from the current values held on BmsInstance.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The total of 15 in the status text matches the number of frames queued below,
            // sendPack through sendPack14.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each Set helper reads its values from the BMS passed in and returns a finished
            // frame; building and queuing alternate, so a helper that throws leaves the earlier
            // frames already queued.
            var sendPack = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack);
            var sendPack1 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack1);
            var sendPack2 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack2);
            var sendPack3 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack3);
            var sendPack4 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack4);
            var sendPack5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack5);
            var sendPack6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack6);
            var sendPack7 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack7);
            var sendPack8 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack8);
            var sendPack9 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack9);
            var sendPack10 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack10);
            var sendPack11 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack11);
            var sendPack12 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack12);
            var sendPack13 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack13);
            var sendPack14 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack14);
        }

        /// <summary>
        /// 成组读取参数
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // As in the write path, the denominator 15 equals the number of read frames queued
            // below; only the BMS address is needed to build them.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            var sendPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack);
            var sendPack1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack1);
            // The total over-discharge read is queued before the total over-charge read, the
            // reverse of the order used in SetParamSetting.
            var sendPack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack3);
            var sendPack2 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack2);
            var sendPack4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack4);
            var sendPack5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack5);
            var sendPack6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack6);
            var sendPack7 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack7);
            var sendPack8 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack8);
            var sendPack9 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack9);
            var sendPack10 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack10);
            var sendPack11 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack11);
            var sendPack12 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack12);
            var sendPack13 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack13);
            var sendPack14 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack14);
        }

        /// <summary>
        /// Writes the settings of configuration group 11 with command 0xf6; every value is taken
        /// from BmsInstance and its address, not from the bms argument.
        /// </summary>
        public SendPack SetHeating(Model.BMS bms)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xf6;
            //mos加热开始温度
            byte MOSHeatStart_H = (byte)((int)((BmsInstance.SystemCfgs[11].Configs[1].SetValue + 273) * 10) >> 8);
            byte MOSHeatStart_L = (byte)((int)((BmsInstance.SystemCfgs[11].Configs[1].SetValue + 273) * 10));
            //mos加热停止温度
            byte MOSHeatStop_H = (byte)((int)((BmsInstance.SystemCfgs[11].Configs[2].SetValue + 273) * 10) >> 8);
            byte MOSHeatStop_L = (byte)((int)((BmsInstance.SystemCfgs[11].Configs[2].SetValue + 273) * 10));


            // Payload layout: byte 0 is 1 when Configs[0].BValue is set and 0 otherwise, bytes 1
            // and 2 hold the start temperature, and bytes 3 and 4 hold the stop temperature, high
            // byte first.
            byte[] dataBuffer = new byte[5];
            dataBuffer[0] = (byte)(BmsInstance.SystemCfgs[11].Configs[0].BValue ? 1 : 0);
            dataBuffer[1] = MOSHeatStart_H;
            dataBuffer[2] = MOSHeatStart_L;
            dataBuffer[3] = MOSHeatStop_H;
            dataBuffer[4] = MOSHeatStop_L;
            var reply = GenCommand(dataBuffer, BmsInstance.Adr, cmd);
            pack.Command = reply;
            pack.Cmd = cmd;
            return pack;
        }
        /// <summary>
        /// Reads the heating settings with command 0xf7; the request carries an empty payload.
        /// </summary>
        public SendPack GetHeating(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xf7;
            var reply = GenCommand(new byte[0], adr, cmd);
            pack.Command = reply;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Requests the protocol serial list with command 0x60 and an empty payload.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x60;
            var reply = GenCommand(new byte[0], adr, cmd);
            pack.Command = reply;
            pack.Cmd = cmd;
            return pack;
        }


        /// <summary>
        /// The payload is a language byte (0 for ZH_CN, 1 for any other), a list byte (0 for CAN, 1
        /// for RS-485), a count byte, and then one ProtocolSerial per item. For example, with start
        /// 8, num 5 and a list of 10 items, 2 items are taken, so the buffer is 5 bytes long with a
        /// count of 2.
        /// </summary>
        public override SendPack GetProtocolNames(Setting.LanguageTypeEnum language, Setting.ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == Setting.ProtocolTypeEnum.CAN && num > 0)
            {
                List<Setting.ProtocolItem> protocolgrouplist = new List<Setting.ProtocolItem>();
                protocolgrouplist = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = protocolgrouplist.Count;
                // The count is written as a single byte, so a slice longer than 255 items would
                // not fit it.
                var dataBuffer = new byte[num + 3];
                dataBuffer[0] = (byte)(language == Setting.LanguageTypeEnum.ZH_CN ? 0 : 1);
                dataBuffer[1] = 0;
                dataBuffer[2] = (byte)num;
                // Take may return fewer than num items near the end of the list, and num is then
                // cut to that count.
                for (int i = 0; i < num; i++)
                {
                    dataBuffer[i + 3] = protocolgrouplist[i].ProtocolSerial;
                }
                var reply = GenCommand(dataBuffer, adr, cmd);
                pack.Command = reply;
                pack.Cmd = cmd;
                // Unlike the other builders in this file, this one also keeps the raw payload
                // without its framing in PackCommand.
                pack.PackCommand = dataBuffer;
                return pack;
            }
            else if (protocolType == Setting.ProtocolTypeEnum._485 && num > 0)
            {
                List<Setting.ProtocolItem> protocolgrouplist = new List<Setting.ProtocolItem>();
                protocolgrouplist = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocolgrouplist.Count;
                var dataBuffer = new byte[num + 3];
                dataBuffer[0] = (byte)(language == Setting.LanguageTypeEnum.ZH_CN ? 0 : 1);
                dataBuffer[1] = 1;
                dataBuffer[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    dataBuffer[i + 3] = protocolgrouplist[i].ProtocolSerial;
                }
                var reply = GenCommand(dataBuffer, adr, cmd);
                pack.Command = reply;
                pack.Cmd = cmd;
                pack.PackCommand = dataBuffer;
                return pack;
            }

            // When num is zero or negative, or the type is neither CAN nor RS-485, the pack comes
            // back with no Command, Cmd or PackCommand set.
            return pack;
        }

        public override SendPack GetMileage(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x43;
            // Any address above 1 is sent as 1, while 0 and 1 pass through unchanged; for example,
            // address 5 is sent as 1.
            adr = adr > 1 ? (byte)1 : adr;
            var reply = GenCommand(new byte[0], adr, cmd);
            pack.Command = reply;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData, asked with
        /// this protocol's 0x43 request.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            // Because the request comes from GetMileage, the same address clamp applies here too.
            return GetMileage(adr);
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xC6;
            var reply = GenCommand(new byte[0], adr, cmd);
            pack.Command = reply;
            pack.Cmd = cmd;
            // This is the only frame in this file that sets IsPolling to true.
            pack.IsPolling = true;
            return pack;
        }
    }
}
