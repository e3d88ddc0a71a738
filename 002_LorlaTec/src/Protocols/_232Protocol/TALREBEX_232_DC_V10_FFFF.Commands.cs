/*
 * Builds and queues RS232 command frames for a battery management board: it writes or reads
 * fifteen parameter groups, and builds single requests for the project serial number, protocol
 * names and software version. SetParamSetting and GetParamSetting each resolve a TaskManager and
 * set BmsInstance.ReadStatu to a progress text ending in "(0/15)". Each then enqueues fifteen
 * packs, one per helper call, with BmsInstance or its Adr as input. The single-request builders
 * wrap a command byte and an optional payload with GenCommand and return a SendPack holding the
 * frame and that byte, leaving it to the caller to queue it.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Linq;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 通用单体带均衡功能的232协议
    /// </summary>
    public partial class TALREBEX_232_DC_V10_FFFF : RS232Protocal
    {
        #region 参数配置

        /// <summary>
        /// 设置BMS参数
        /// </summary>
        /// <returns></returns>
        public override void SetParamSetting()
        {
            // The TaskManager is fetched from BootStrapper on every call, and every pack built
            // below goes onto its transfer queue in the order written here.
            TaskManager transfer = BootStrapper.Resolve<TaskManager>();
            // The "15" in the progress text equals the number of packs enqueued below, so adding
            // or dropping a parameter group means changing this text too.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            #region 配置单体过压保护+2字节
            // Set helpers receive the whole BmsInstance because they need its configured values
            // for the payload; the read helpers further down need only the address.
            SendPack sendPack1 = SetSingleOverChargeParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack1);//入发送队列
            #endregion

            #region 配置单体过放保护+2字节
            SendPack sendPack2 = SetSingleOverDisChargeParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack2);//入发送队列
            #endregion

            #region 配置总压过压保护+2字节
            // Writes put total over-voltage before total over-discharge, while GetParamSetting
            // reads these two groups in the reverse order.
            SendPack sendPack3 = SetTotalOverChargeParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack3);//入发送队列
            #endregion

            #region 配置总压过放保护+2字节
            SendPack sendPack4 = SetTotalOverDisChargeParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack4);//入发送队列
            #endregion

            #region 配置充电过流保护+2字节
            SendPack sendPack5 = SetChargeOverCurrentParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack5);//入发送队列
            #endregion

            #region 配置放电过流保护1参数+4字节
            // Discharge over-current has two separate groups, this one and the next, each written
            // with its own pack.
            SendPack sendPack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack6);//入发送队列
            #endregion

            #region 配置放电过流保护2参数+4字节
            SendPack sendPack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack7);//入发送队列
            #endregion

            #region 配置满电参数和电池告警参数 +8字节
            // Full-charge and battery alarm settings share one pack, the largest group in this
            // sequence.
            SendPack sendPack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            transfer.Transfer_Enqueue(sendPack8);//入发送队列
            #endregion

            #region 配置高温参数+6字节
            SendPack sendPack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack9);//入发送队列
            #endregion

            #region 配置低温参数+6字节
            SendPack sendPack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack10);//入发送队列
            #endregion

            #region 配置短路延时参数+2字节
            SendPack sendPack11 = SetShortCircuitDelayParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack11);//入发送队列
            #endregion

            #region 配置均衡参数+4字节
            // The matching read helper is named GetEqualizationParameters rather than following
            // the Read prefix.
            SendPack sendPack12 = SetEqualizationParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack12);//入发送队列
            #endregion

            #region 配置单体休眠参数+4字节
            SendPack sendPack13 = SetSingleHibernateParameter(BmsInstance);
            transfer.Transfer_Enqueue(sendPack13);//入发送队列
            #endregion

            #region 配置MOS高温参数+6字节
            SendPack sendPack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack14);//入发送队列
            #endregion

            #region 配置环境参数参数+6字节
            SendPack sendPack15 = SetAmbientTemperatureParameters(BmsInstance);
            transfer.Transfer_Enqueue(sendPack15);//入发送队列
            #endregion
        }

        #endregion 参数配置

        #region 读取BMS参数

        /// <summary>
        /// 读取协BMS的参数
        /// </summary>
        /// <returns></returns>
        public override void GetParamSetting()
        {
            TaskManager transfer = BootStrapper.Resolve<TaskManager>();
            // Mirrors SetParamSetting but starts from the "Reading" resource text; the fifteen
            // reads cover the same groups as the fifteen writes.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            #region 读取单体过压保护参数 6字节
            // Only the battery address is passed, so each read request carries no parameter
            // values.
            SendPack sendPack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack1);//入发送队列
            #endregion

            #region 读取单体过放保护参数 6字节
            SendPack sendPack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack2);//入发送队列
            #endregion

            #region 读取总压过放保护参数  6字节
            // Total over-discharge is read before total over-voltage here, the reverse of the
            // write order.
            SendPack sendPack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack3);//入发送队列
            #endregion

            #region 读取总压过压保护参数  6字节
            SendPack sendPack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack4);//入发送队列
            #endregion

            #region 读取充电过流保护参数1  4字节
            SendPack sendPack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack5);//入发送队列
            #endregion

            #region 读取放电过流保护参数1  4字节
            SendPack sendPack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack6);//入发送队列
            #endregion

            #region 读取放电过流保护参数2  4字节
            SendPack sendPack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack7);//入发送队列
            #endregion

            #region 读取满电参数和电池告警参数 8字节
            SendPack sendPack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack8);//入发送队列
            #endregion

            #region 读取电池高温参数 6字节
            SendPack sendPack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack9);//入发送队列
            #endregion

            #region 读取电池低温参数 6字节
            SendPack sendPack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack10);//入发送队列
            #endregion

            #region 读取短路延时参数 2字节
            SendPack sendPack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack11);//入发送队列
            #endregion

            #region 读取单体均衡参数 4字节
            // This is the equalization read, despite its Get prefix.
            SendPack sendPack12 = GetEqualizationParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack12);//入发送队列
            #endregion

            #region 读取单体休眠参数 4字节
            SendPack sendPack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack13);//入发送队列
            #endregion

            #region 读取MOS高温参数 6字节
            SendPack sendPack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack14);//入发送队列
            #endregion

            #region 读取环境温度参数 6字节
            SendPack sendPack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            transfer.Transfer_Enqueue(sendPack15);//入发送队列
            #endregion
        }

        #endregion 读取BMS参数

        #region 获取项目流水号

        /// <summary>
        /// 构造获取项目流水号协议
        /// </summary>
        /// <param name="adr">电池地址</param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();

            // Command 0x60 carries an empty payload, so the frame holds only what GenCommand adds
            // around the address and command byte.
            byte cmd = (byte)0x60;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);

            sendPack.Command = command;
            sendPack.Cmd = cmd;

            return sendPack;
        }

        #endregion 获取项目流水号

        #region 获取项目协议名称

        /// <summary>
        /// 构造获取项目协议名称协议
        /// </summary>
        /// <param name="language">语言类型</param>
        /// <param name="adr">电池地址</param>
        /// <param name="start">开始序号</param>
        /// <param name="num">数量</param>
        /// <param name="protocolType">流水号类型</param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPack = new SendPack();

            byte cmd = (byte)0x61;

            // The CAN branch runs only for a positive num; a zero or negative num, or a protocol
            // type other than _CAN or _485, skips both branches.
            if (protocolType == ProtocolTypeEnum._CAN && num > 0)
            {
                var list = new System.Collections.Generic.List<ProtocolItem>();

                // Skip and Take clamp to the list end, so with 10 items, start 8 and num 5, two
                // items come back and num becomes 2.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                // Payload layout: byte 0 is the language flag, byte 1 the list type, byte 2 the
                // item count, then one ProtocolSerial byte per item; in the example above the
                // array is 2 + 3 = 5 bytes.
                byte[] data = new byte[num + 3];

                // Chinese (ZH_CN) maps to 0; every other language maps to 1.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // 0x00 marks the CAN list; the 485 branch sends 0x01 in this position.
                data[1] = 0x00;
                data[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    // If fewer than num items remain after start, num was cut to the items taken.
                    data[i + 3] = list[i].ProtocolSerial;
                }

                byte[] command = GenCommand(data, adr, cmd);

                sendPack.Command = command;
                sendPack.Cmd = cmd;
                // PackCommand keeps the raw payload alongside the framed command, so the request's
                // item serials stay available without unpacking the frame.
                sendPack.PackCommand = data;

                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                var list = new System.Collections.Generic.List<ProtocolItem>();

                // Same windowing as the CAN branch, applied to RS485ProtocolList, and num is again
                // reset to the count actually taken.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                byte[] data = new byte[num + 3];

                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // 0x01 marks the 485 list in the payload.
                data[1] = 0x01;
                data[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    // The same applies here to RS485ProtocolList.
                    data[i + 3] = list[i].ProtocolSerial;
                }

                byte[] command = GenCommand(data, adr, cmd);

                sendPack.Command = command;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = data;

                return sendPack;
            }

            // Reached when no branch matched; the returned SendPack has neither Command nor Cmd
            // assigned.
            return sendPack;
        }

        #endregion 获取项目协议名称

        #region 获取PACE软件版本信息

        /// <summary>
        /// 构造获取PACE软件版本信息协议
        /// </summary>
        /// <param name="adr">电池地址</param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();
            // Command 0xC6 with an empty payload, framed the same way as the serial-number
            // request.
            byte cmd = 0xC6;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            sendPack.IsPolling = true;  //此协议仅在轮询时发送

            return sendPack;
        }

        #endregion 获取PACE软件版本信息
    }
}
