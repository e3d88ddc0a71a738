/*
 * Builds the request packets for one BMS protocol and queues them to a device over a serial link.
 * SetParamSetting and GetParamSetting each resolve the shared TaskManager, set
 * BmsInstance.ReadStatu to a localized "Writing" or "Reading" label with a "(0/15)" counter, and
 * enqueue fifteen packets, one per parameter group. The write builders take the whole BmsInstance
 * to read its values, and the read builders take only its address. The remaining methods wrap a
 * GenCommand frame in a SendPack and record the command byte in Cmd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;


namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// OT023_BS_UART_HS001_V10 协议
    /// </summary>
    public partial class OT023_BS_UART_HS001_V10 : RS232Protocal
    {

        /*
        读参数：单体过压保护，单体过压恢复，单体欠压保护，单体欠压恢复，总体过压保护，总体过压恢复，总体欠压保护，总体欠压恢复，充电过流保护，放电过流保护1，放电过流保护2，满充电压，满充电流，电池量过低报警，电池均衡开关，电池均衡启动电压，电池均衡压差，电池均衡保持时间，电池最高温度报警，电池最高温度恢复，电池最低温度报警，电池最低温度恢复，短路延时，短路延时锁定时间，休眠电压，休眠时间，MOSFET超温保护阀值，MOSFET超温恢复值，环境最高温度报警，环境最高温度恢复。
        设参数：单体过压保护，单体过压恢复，单体欠压保护，单体欠压恢复，总体过压保护，总体过压恢复，总体欠压保护，总体欠压恢复，充电过流保护，放电过流保护1，放电过流保护2，满充电压，满充电流，电池量过低报警，电池均衡开关，电池均衡启动电压，电池均衡压差，电池均衡保持时间，电池最高温度报警，电池最高温度恢复，电池最低温度报警，电池最低温度恢复，短路延时，短路延时锁定时间，休眠电压，休眠时间，MOSFET超温保护阀值，MOSFET超温恢复值，环境最高温度报警，环境最高温度恢复。
         */

        /// <summary>
        /// 设置BMS参数
        /// </summary>
        public override void SetParamSetting()
        {
            // Nothing is sent in this method. Each builder returns a SendPack that is handed to
            // Transfer_Enqueue, so the groups go into the queue in the order of the calls below.
            // The status label's "(0/15)" total matches the fifteen enqueue calls that follow.
            TaskManager? taskManager = BootStrapper.Resolve<TaskManager>();

            /******************************BMS-01系统参数********************************/
            /**************************/
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing")
                + "(0/15)";

            /*单体过压保护，及恢复值1，单体过压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x64 = SetSingleOverChargeParameters(BmsInstance);
            // Cell over-voltage group, command 0x64. Every following step repeats this pattern of
            // building one packet from BmsInstance and queuing it.
            taskManager.Transfer_Enqueue(transferCommand0x64);

            /*单体欠压保护，及恢复值1，单体欠压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x65 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x65);

            /*总体过压保护，及恢复值1，总体过压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x66 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x66);

            /*总体欠压保护，及恢复值1，总体欠压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x67 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x67);

            /*充电过流保护1，及恢复值1，充电过流保护2，及恢复值2(MA),延时时间(mS),SOC-Index*/
            var transferCommand0x68 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x68);

            /*放电过流保护1，及恢复值1，放电过流保护2，及恢复值2(MA),延时时间(mS),SOC-Index*/
            var transferCommand0x69 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x69);

            // Command 0x6a is the second discharge over-current group, queued straight after 0x69
            // with no comment of its own.
            var transferCommand0x6a = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x6a);

            /*满充电压，满充电流，电池量过低报警，均衡开关，电池均衡启动电压，电池均衡压差，电池均衡保持时间*/
            var transferCommand0x6b = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x6b);

            /*电池高温保护值，恢复值，延时S*/
            var transferCommand0x6c = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x6c);

            /*电池低温保护1，及恢复值1，电池低温保护2，及恢复值2(℃),延时时间(mS),SOC-Index*/
            var transferCommand0x6d = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x6d);

            /*短路保护延时,保护延时锁定时间*/
            var transferCommand0x6e = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x6e);

            /*充电均衡，使能开关，及电压压差(MV)*/
            var transferCommand0x71 = SetEqualizationParameters(BmsInstance);
            // Equalization, command 0x71, is queued as its own packet after 0x6b, even though the
            // 0x6b comment also lists balance fields.
            taskManager.Transfer_Enqueue(transferCommand0x71);

            /*休眠电压，休眠时间*/
            var transferCommand0x73 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x73);

            /*MOS管超温保护，MOS管超温恢复*/
            var transferCommand0x7e = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x7e);

            /*环境最高温度报警，环境最高温度恢复*/
            var transferCommand0x7f = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(transferCommand0x7f);
        }

        /// <summary>
        /// 读取BMS参数
        /// </summary>
        public override void GetParamSetting()
        {
            // Read counterpart of SetParamSetting, queuing the same fifteen command codes. Each
            // read builder needs only BmsInstance.Adr, because the request carries no parameter
            // values.
            TaskManager? taskManager = BootStrapper.Resolve<TaskManager>();

            /******************************BMS-01系统参数********************************/
            /**************************/
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading")
                + "(0/15)";

            /*单体过压保护，及恢复值1，单体过压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x64 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x64);

            /*单体欠压保护，及恢复值1，单体欠压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x65 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x65);

            /*总体欠压保护，及恢复值1，总体欠压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x67 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            // In the read sequence, total under-voltage (0x67) is queued before total over-voltage
            // (0x66), which is the reverse of the write order.
            taskManager.Transfer_Enqueue(transferCommand0x67);

            /*总体过压保护，及恢复值1，总体过压保护，及恢复值2(Mv),延时时间(S),SOC-Index*/
            var transferCommand0x66 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x66);

            /*充电过流保护1，及恢复值1，充电过流保护2，及恢复值2(MA),延时时间(mS),SOC-Index*/
            var transferCommand0x68 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x68);

            /*放电过流保护1，及恢复值1，放电过流保护2，及恢复值2(MA),延时时间(mS),SOC-Index*/
            var transferCommand0x69 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x69);

            var transferCommand0x6a = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x6a);

            /*满充电压，满电电流，电池电量过低报警*/
            var transferCommand0x6b = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x6b);

            /*电池高温保护值，恢复值，延时S*/
            var transferCommand0x6c = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x6c);

            /*电池低温保护值，恢复值，延时S*/
            var transferCommand0x6d = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x6d);

            /*短路延时*/
            var transferCommand0x6e = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x6e);

            /*电池均衡开关，电池均衡启动电压，电池均衡压差，电池均衡保持时间*/
            var transferCommand0x71 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x71);

            /*休眠电压，休眠时间*/
            var transferCommand0x73 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x73);

            /*MOS管超温保护，MOS管超温恢复*/
            var transferCommand0x7e = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x7e);

            /*环境最高温度报警，环境最高温度恢复*/
            var transferCommand0x7f = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(transferCommand0x7f);
        }

        /// <summary>
        /// 获取BMS序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Serial-number request: command 0x60 with an empty payload. Only Command and Cmd are
            // filled in, and PackCommand and IsPolling keep their defaults.
            SendPack send = new SendPack();
            byte[] thisCommand;
            byte cmd = 0x60;

            thisCommand = GenCommand(new byte[] { }, adr, cmd);

            send.Command = thisCommand;
            send.Cmd = cmd;

            return send;
        }

        /// <summary>
        /// 获取BMS标题名称
        /// </summary>
        /// <param name="language">语言类型</param>
        /// <param name="protocolType">协议类型：CAN/485</param>
        /// <param name="adr">地址</param>
        /// <param name="start">起始序号</param>
        /// <param name="num">需获取的序号数</param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack send = new SendPack();
            byte[] thisCommand;
            byte cmd = 0x61;

            // The payload is built only for CAN or _485 with a positive num. Any other protocol
            // type, or a num of zero or less, falls through to return the empty SendPack at the
            // end.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> ProtocolItems = new List<ProtocolItem>();
                // Skip/Take return fewer than num items when start + num runs past the end of the
                // list, and num is then cut to that count.
                ProtocolItems = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // num is reduced to the number of items actually taken, so the count byte and the
                // array size match the serials that are sent. For example, with 12 CAN items,
                // start=10 and num=5, Skip leaves 2 items, so num becomes 2. The payload is then
                // [lang, 0, 2, serial10, serial11]. A start past the end of the list leaves num at
                // 0, and a header-only payload is still sent.
                num = ProtocolItems.Count;
                // The layout is three header bytes (language, protocol type, count) followed by
                // one ProtocolSerial byte per item.
                byte[] command = new byte[num + 3];

                //OT协议
                command[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1); //语言类型: 0-中文,1-ENG，供参考注释
                command[1] = 0; //协议类型: 0-CAN, 1-485，供参考注释
                command[2] = (byte)(num); //本次协议的个数
                for (int i = 0; i < num; i++)
                {
                    command[i + 3] = ProtocolItems[i].ProtocolSerial;
                }

                // GenCommand wraps the payload with the address and command 0x61. The raw payload
                // is also kept in PackCommand.
                thisCommand = GenCommand(command, adr, cmd);

                send.Command = thisCommand;
                send.Cmd = cmd;
                send.PackCommand = command;

                return send;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> ProtocolItems = new List<ProtocolItem>();
                // As in the CAN branch, num is cut to the items taken from RS485ProtocolList.
                ProtocolItems = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = ProtocolItems.Count;
                byte[] command = new byte[num + 3];

                //OT协议
                command[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1); //语言类型: 0-中文,1-ENG，供参考注释
                command[1] = 1; ; //协议类型: 0-CAN, 1-485，供参考注释
                command[2] = (byte)(num); //本次协议的个数
                for (int i = 0; i < num; i++)
                {
                    command[i + 3] = ProtocolItems[i].ProtocolSerial;
                }

                thisCommand = GenCommand(command, adr, cmd);

                send.Command = thisCommand;
                send.Cmd = cmd;
                send.PackCommand = command;

                return send;
            }

            // Reached only when neither branch applies. The returned SendPack has no Command or
            // Cmd set by this method.
            return send;
        }

        /// <summary>
        /// 密钥相关设置
        /// </summary>
        /// <param name="bms"></param>
        /// <param name="cmd">01-请求挑战，02-发送响应，03-复位密钥</param>
        /// <returns></returns>
        public SendPack SecretKeyCommand(BMS bms, byte cmd)
        {
            // Every key operation is sent as command 0xf0, and the first payload byte selects the
            // sub-operation.
            SendPack send = new SendPack();
            byte[] thisCommand;
            byte command = 0xf0;

            switch(cmd)
            {
                case 0x01: //请求挑战
                    // Challenge request: the payload is the single sub-command byte 0x01.
                    thisCommand = GenCommand(new byte[] { 0x01 }, bms.Adr, command);
                    break;
                case 0x02: //发送响应
                    // Response: the payload is the sub-command byte followed by the ASCII bytes of
                    // SystemCfgs[9].Configs[0].SetStrValue. That string comes from BmsInstance,
                    // while the address comes from the bms parameter. Encoding.ASCII turns any
                    // non-ASCII character into '?'. For example, a 6-character ASCII value gives a
                    // 7-byte payload.
                    thisCommand = GenCommand(new byte[] { cmd }
                        .Concat(Encoding.ASCII.GetBytes(BmsInstance.SystemCfgs[9].Configs[0].SetStrValue)).ToArray(), bms.Adr, command);
                    break;
                case 0x03: //复位密钥
                    // Key reset: the payload is the single sub-command byte 0x03.
                    thisCommand = GenCommand(new byte[] { 0x03 }, bms.Adr, command);
                    break;
                default:
                    // An unknown sub-command yields an empty Command array, but Cmd is still set
                    // to 0xf0 below.
                    thisCommand = new byte[] { };
                    break;
            }

            send.Command = thisCommand;
            send.Cmd = command;

            return send;
        }

        /// <summary>
        /// 读取BMS匹配软件版本
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Software-version request: command 0xc6 with an empty payload.
            SendPack send = new SendPack();
            byte[] thisCommand;
            byte cmd = 0xc6;

            thisCommand = GenCommand(new byte[] { }, adr, cmd);

            send.Command = thisCommand;
            send.Cmd = cmd;
            // This is the only builder in this file that sets IsPolling, which marks this request
            // differently from the other one-off requests here.
            send.IsPolling = true;

            return send;
        }
    }
}
