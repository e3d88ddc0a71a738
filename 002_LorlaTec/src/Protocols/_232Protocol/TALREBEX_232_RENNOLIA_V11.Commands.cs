/*
 * Builds command frames for a battery management unit over this RS232 protocol. SetParamSetting
 * and GetParamSetting each build fifteen SendPacks for BmsInstance and add them, one by one, to a
 * shared TaskManager queue. The other methods build one frame through GenCommand from a command
 * byte, the device address and a payload. They return that frame to the caller instead of queuing
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RENNOLIA_V11 : RS232Protocal
    {
        /// <summary>
        /// Each write frame is built from the values held in BmsInstance at call time. The frames
        /// are only queued here and are sent later by the TaskManager.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager comes from BootStrapper, and each Transfer_Enqueue call adds one
            // pack. Frames therefore leave in the order of the calls below.
            var tm = BootStrapper.Resolve<TaskManager>();
            // The 15 in the status text matches the fifteen packs queued below. This method sets
            // the counter only to its starting value.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            //电池单体过压保护电压


            var sendpack0 = this.SetSingleOverChargeParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack0);

            //电池单体过放保护电压

            var sendpack1 = this.SetSingleOverDisChargeParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack1);

            //电池总压过压保护电压

            var sendpack2 = this.SetTotalOverChargeParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack2);

            //电池总压过放保护电压

            var sendpack3 = this.SetTotalOverDisChargeParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack3);

            //充电过流保护电流

            var sendpack5 = this.SetChargeOverCurrentParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack5);

            //放电过流保护电流1

            var sendpack7 = this.SetDisChargeOverCurrent1Parameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack7);

            //放电过流保护电流2

            var sendpack8 = this.SetDisChargeOverCurrent2Parameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack8);

            //电池满电参数及满电预警

            var sendpack10 = this.SetFullParametersAndBatteryAlarm(BmsInstance);

            tm.Transfer_Enqueue(sendpack10);

            //电池高温保护温度和恢复温度

            var sendpack11 = this.SetBatteryHighTemperatureParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack11);

            //电池低温保护温度和恢复温度

            var sendpack13 = this.SetBatteryLowTemperatureParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack13);

            //短路保护延时和释放时间

            var sendpack15 = this.SetShortCircuitDelayParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack15);

            // The equalization group has no label, and it is queued between the short-circuit
            // delay group and the hibernate group.
            var sendpack16 = this.SetEqualizationParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack16);

            //单体休眠参数

            var sendpack17 = this.SetSingleHibernateParameter(BmsInstance);

            tm.Transfer_Enqueue(sendpack17);

            //MOS温度保护值和恢复值

            var sendpack19 = this.SetMOSFETHighTemperatureParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack19);

            //环境温度保护值和恢复值

            var sendpack20 = this.SetAmbientTemperatureParameters(BmsInstance);

            tm.Transfer_Enqueue(sendpack20);
        }

        /// <summary>
        /// These read requests take only BmsInstance.Adr, so none of them carry parameter values.
        /// The queue order differs from SetParamSetting: total over-discharge is requested before
        /// total over-charge.
        /// </summary>
        public override void GetParamSetting()
        {
            var tm = BootStrapper.Resolve<TaskManager>();
            // The status starts at 0 of 15, matching the fifteen read requests queued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            //电池单体过压保护电压

            var sendpack0 = this.ReadSingleOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack0);


            //电池单体过放保护电压

            var sendpack1 = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack1);


            //电池总压过放保护电压

            var sendpack3 = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack3);


            //电池总压过压保护电压

            var sendpack2 = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack2);


            //充电过流保护电流

            var sendpack5 = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack5);


            //放电过流保护电流1

            var sendpack7 = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack7);


            //放电过流保护电流2

            var sendpack8 = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack8);


            //电池满电参数及满电预警

            var sendpack10 = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            tm.Transfer_Enqueue(sendpack10);


            //电池高温保护温度和恢复温度

            var sendpack11 = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack11);

            //电池低温保护温度和恢复温度

            var sendpack13 = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack13);

            //短路保护延时和释放时间

            var sendpack15 = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack15);

            // This request is built by GetEqualizationParameters rather than a Read method, but
            // like the others it takes only the address.
            var sendpack16 = this.GetEqualizationParameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack16);

            //读取单体休眠参数

            var sendpack17 = this.ReadSingleHibernateParameter(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack17);

            //MOS温度保护值和恢复值

            var sendpack19 = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack19);

            //环境温度保护值和恢复值

            var sendpack20 = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);

            tm.Transfer_Enqueue(sendpack20);
        }

        /// <summary>
        /// Asks for the protocol serial list with command 0x60 and an empty payload. Only Command
        /// and Cmd are set, and PackCommand stays unset.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var sendpack = new SendPack();

            var cmd = (byte)0x60;

            // GenCommand combines the payload, the address and the command byte into the full
            // frame stored in Command.
            var command = GenCommand(new byte[] { }, adr, cmd);

            sendpack.Command = command;
            sendpack.Cmd = cmd;
            return sendpack;
        }

        /// <summary>
        /// Builds command 0x61 to fetch protocol names. The payload is a language byte, a bus byte,
        /// a count byte, then one serial byte per protocol. For example, num = 4 gives a 7-byte
        /// payload. If the protocol type is neither CAN nor _485, or num is zero or less, this
        /// returns an empty SendPack with no Command set.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            var sendpack = new SendPack();

            var cmd = (byte)0x61;

            // The num > 0 check runs before Skip, so a start past the end of the list still
            // reaches this code. num then becomes 0, and a 3-byte payload with a count byte of 0
            // is still sent.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                var protocollist = new List<ProtocolItem>();
                // Skip and Take can return fewer than num items when start + num runs past the end
                // of the list, and num is then cut to that count.
                protocollist = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // For example, with a list of 5 items, start = 2 and num = 4 give items 2 to 4.
                // num becomes 3 and the payload is 6 bytes long.
                num = protocollist.Count;
                var packcommand = new byte[num + 3];

                // ZH_CN maps to 0, and every other language maps to 1.
                packcommand[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0 : (byte)1;
                // Bus byte 0 pairs with CANProtocolList in this branch.
                packcommand[1] = 0;
                packcommand[2] = (byte)num;
                for (var i = 0; i < num; i++)
                {
                    // Serial bytes follow in list order from index 3, one byte per ProtocolItem
                    // taken.
                    packcommand[i + 3] = protocollist[i].ProtocolSerial;
                }

                var command = GenCommand(packcommand, adr, cmd);

                sendpack.Command = command;
                sendpack.Cmd = cmd;
                // PackCommand keeps the raw payload next to the framed Command, so callers can see
                // which serials were requested.
                sendpack.PackCommand = packcommand;
                return sendpack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                var protocollist = new List<ProtocolItem>();
                // This branch mirrors the CAN branch but takes serials from RS485ProtocolList and
                // uses bus byte 1.
                protocollist = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocollist.Count;
                var packcommand = new byte[num + 3];

                packcommand[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0 : (byte)1;
                packcommand[1] = 1;
                packcommand[2] = (byte)num;
                for (var i = 0; i < num; i++)
                {
                    packcommand[i + 3] = protocollist[i].ProtocolSerial;
                }

                var command = GenCommand(packcommand, adr, cmd);

                sendpack.Command = command;
                sendpack.Cmd = cmd;
                sendpack.PackCommand = packcommand;
                return sendpack;
            }
            // Any other protocol type, or a num of zero or less, reaches this return.
            return sendpack;
        }

        /// <summary>
        /// Asks for the special parameters with command 0x7B and an empty payload, setting only
        /// Command and Cmd.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr)
        {
            var sendpack = new SendPack();

            var cmd = (byte)0x7B;

            var command = GenCommand(new byte[] { }, adr, cmd);

            sendpack.Command = command;
            sendpack.Cmd = cmd;
            return sendpack;
        }

        /// <summary>
        /// Asks for software version information with command 0xC6 and an empty payload.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            var sendpack = new SendPack();

            var cmd = (byte)0xC6;

            var command = GenCommand(new byte[] { }, adr, cmd);

            sendpack.Command = command;
            sendpack.Cmd = cmd;
            // This is the only builder in this file that marks its pack as polling. The other
            // packs keep the default value of IsPolling.
            sendpack.IsPolling = true;
            return sendpack;
        }
    }
}
