/*
 * Builds request frames for an RS232 battery management protocol and hands them to a shared task
 * manager. SetParamSetting and GetParamSetting each resolve the TaskManager, set a progress label
 * on BmsInstance, and then enqueue fifteen parameter packets one after another in the order
 * written. The Set builders receive the whole BmsInstance, while the Read builders receive only
 * its address. GetProtocolSerials, GetProtocolNames and GetPaceSoftwareVersionInformation each
 * build a single SendPack. They fill Command with the frame from GenCommand and Cmd with the
 * command code, and return the pack without enqueuing it.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_OLT_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// 设置所有的BMS参数
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from the container on every call, and all fifteen
            // packets go to that one instance.
            Model.TaskManager taskManager = Service.BootStrapper.Resolve<Model.TaskManager>();
            // The denominator 15 matches the number of packets enqueued below (sendPack plus
            // sendPack0 through sendPack13), so adding or removing a packet changes the real
            // total.
            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            //单体过充
            Interface.SendPack sendPack = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack);
            
            //单体过放
            Interface.SendPack sendPack0 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack0);

            //总压过充
            Interface.SendPack sendPack1 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack1);

            //总压过放
            Interface.SendPack sendPack2 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack2);

            //充电过流
            Interface.SendPack sendPack3 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack3);

            //放电过流1
            Interface.SendPack sendPack4 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack4);

            //放电过流2
            Interface.SendPack sendPack5 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack5);

            //满充参数及电池告警
            Interface.SendPack sendPack6 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack6);

            //电池高温参数
            Interface.SendPack sendPack7 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack7);

            // The low-temperature packet is named sendPack13 but is the tenth one enqueued, right
            // after the high-temperature packet.
            Interface.SendPack sendPack13 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack13);

            //放电短路延时判断
            Interface.SendPack sendPack8 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack8);

            //均衡参数
            Interface.SendPack sendPack9 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack9);

            //单体休眠电压
            Interface.SendPack sendPack10 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack10);

            //MOSFET高温过温参数
            Interface.SendPack sendPack11 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack11);

            //环境过温参数
            Interface.SendPack sendPack12 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendPack12);
        }

        /// <summary>
        /// 获取所有的BMS参数
        /// </summary>
        public override void GetParamSetting()
        {
            Model.TaskManager taskManager = Service.BootStrapper.Resolve<Model.TaskManager>();
            // Same label scheme as SetParamSetting, using the "Reading" resource, with fifteen
            // read requests following.
            BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            //单体过充
            Interface.SendPack sendPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            // Read builders get only BmsInstance.Adr, because a read request carries no parameter
            // values.
            taskManager.Transfer_Enqueue(sendPack);

            //单体过放
            Interface.SendPack sendPack0 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack0);

            //总压过放
            Interface.SendPack sendPack1 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            // Total over-discharge is enqueued here before total over-charge, which is the reverse
            // of the order in SetParamSetting.
            taskManager.Transfer_Enqueue(sendPack1);

            //总压过充
            Interface.SendPack sendPack2 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack2);

            //充电过流
            Interface.SendPack sendPack3 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack3);

            //放电过流1
            Interface.SendPack sendPack4 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack4);

            //放电过流2
            Interface.SendPack sendPack5 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack5);

            //满充参数及电池告警
            Interface.SendPack sendPack6 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack6);

            //电池高温参数
            Interface.SendPack sendPack7 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack7);

            //电池低温参数
            Interface.SendPack sendPack13 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack13);

            //放电短路延时判断
            Interface.SendPack sendPack8 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack8);

            //均衡参数
            Interface.SendPack sendPack9 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack9);

            //单体休眠电压
            Interface.SendPack sendPack10 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack10);

            //MOSFET高温过温参数
            Interface.SendPack sendPack11 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack11);

            //环境过温参数
            Interface.SendPack sendPack12 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendPack12);
        }

        /// <summary>
        /// 获取指定地址的协议数据区序号
        /// </summary>
        public override Interface.SendPack GetProtocolSerials(byte adr)
        {
            Interface.SendPack s = new Interface.SendPack();
            // Code 0x60 is sent with an empty data array, so the frame carries only the address
            // and the command code.
            byte cmdCode = 0x60;
            var cmd = GenCommand(new byte[] { }, adr, cmdCode);
            s.Command = cmd;
            s.Cmd = cmdCode;
            return s;
        }

        /// <summary>
        /// 获取数据区名称
        /// </summary>
        /// <param name="language">语言类型（0代表中文1代表英文）</param>
        /// <param name="protocolType">数据区类型（RS232/RS485/CAN）</param>
        /// <param name="adr">协议地址</param>
        /// <param name="start">起始序号</param>
        /// <param name="num">采集数量</param>
        /// <returns></returns>
        public override Interface.SendPack GetProtocolNames(Model.Setting.LanguageTypeEnum language, Model.Setting.ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            Interface.SendPack s = new Interface.SendPack();
            byte cmdCode = 0x61;
            // Only the _232 and _485 branches build a frame. For any other protocol type, or for
            // num of zero or less, s is returned with Command and Cmd left at their defaults.
            if (protocolType == Model.Setting.ProtocolTypeEnum._232&&num>0)
            {
                var protocolItemList = new List<Model.Setting.ProtocolItem>();
                // Take returns fewer than num items when the list runs short, and num is then cut
                // to that count.
                protocolItemList = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // Skip and Take return fewer than num items when the list runs short, so num is
                // reassigned to the real count. For example, with start=2, num=5 and a 4-item
                // list, Skip leaves 2 items and num becomes 2.
                num = protocolItemList.Count;
                // The payload is three header bytes followed by one serial per item. In the
                // example above, ss has length 5: language, type, the count 2, and then two
                // serials.
                var ss = new byte[num + 3];
                // ZH_CN maps to 0 and every other language maps to 1.
                ss[0] = (byte)(language == Model.Setting.LanguageTypeEnum.ZH_CN ? 0 : 1);//语言类型
                ss[1] = 0;//数据区类型0-CAN，1-RS485，2-RS232
                // The count is cast to byte, so it only matches num when there are at most 255
                // items.
                ss[2] = (byte)num;//数据区数量
                for (int i = 0; i < num; i++)
                {
                    ss[i + 3] = protocolItemList[i].ProtocolSerial;
                }
                var cmd = GenCommand(ss, adr, cmdCode);
                s.Command = cmd;
                s.Cmd = cmdCode;
                // PackCommand keeps the unframed payload next to the framed Command.
                s.PackCommand = ss;
                return s;
            }
            else if (protocolType == Model.Setting.ProtocolTypeEnum._485 && num > 0)
            {
                var protocolItemList = new List<Model.Setting.ProtocolItem>();
                // Same layout as the branch above, but the serials come from RS485ProtocolList and
                // the type byte is 1.
                protocolItemList = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocolItemList.Count;
                var ss = new byte[num + 3];
                ss[0] = (byte)(language == Model.Setting.LanguageTypeEnum.ZH_CN ? 0 : 1);//语言类型
                ss[1] = 1;//数据区类型0-CAN，1-RS485，2-RS232
                ss[2] = (byte)num;//数据区数量
                for (int i = 0; i < num; i++)
                {
                    ss[i + 3] = protocolItemList[i].ProtocolSerial;
                }
                var cmd = GenCommand(ss, adr, cmdCode);
                s.Command = cmd;
                s.Cmd = cmdCode;
                s.PackCommand = ss;
                return s;
            }
            // Reached only when neither branch matched, so this pack has no Command set.
            return s;
        }

        public override Interface.SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            var sendPack = new Interface.SendPack();
            // Like GetProtocolSerials, this request sends an empty data array with only the
            // command code 0xC6.
            byte cmdCode = 0xC6;
            var msgData = GenCommand(new byte[] { }, adr, cmdCode);
            sendPack.Command = msgData;
            sendPack.Cmd = cmdCode;
            // This is the only builder in this class that sets IsPolling, which marks the version
            // request as a polling packet.
            sendPack.IsPolling = true;
            return sendPack;
        }
    }
}
