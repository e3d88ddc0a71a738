/*
 * Builds the request frames this RS-485 battery-management protocol sends to a device. Each
 * builder picks a one-byte command code and fills a data area, then passes both with a device
 * address to GenCommand. It stores the resulting frame and the code on a SendPack. The two
 * parameter methods don't return a pack: they set a progress text on BmsInstance and queue fifteen
 * write or fifteen read packs on the TaskManager resolved from BootStrapper, in a fixed order. The
 * other builders return one pack for the caller to queue, covering heating settings, protocol
 * serials and names, mileage and summary data, and version information.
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
    public partial class VALLETRO_485_HS002_V15 : RS485Protocal
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager task = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" denominator matches the fifteen packs queued below, so adding or
            // removing a step means changing this text too.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            //0.单体过压保护
            var sendPack = SetSingleOverChargeParameters(BmsInstance);
            // Packs go to the queue in the order written here, one Transfer_Enqueue per parameter
            // group, all built from the current values on BmsInstance.
            task.Transfer_Enqueue(sendPack);

            //1.单体过放保护
            sendPack = SetSingleOverDisChargeParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //2.总体过压保护
            sendPack = SetTotalOverChargeParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //3.总体过放保护
            sendPack = SetTotalOverDisChargeParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //4.充电过流保护
            sendPack = SetChargeOverCurrentParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //5.放电过流1 保护
            sendPack = SetDisChargeOverCurrent1Parameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //6.放电过流2 保护
            sendPack =SetDisChargeOverCurrent2Parameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //7.满电 电压 电流
            sendPack = SetFullParametersAndBatteryAlarm(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //IGBT（MOSFET）高温保护
            sendPack = SetBatteryHighTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //电池低温断开保护
            sendPack = SetBatteryLowTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //0x00 短路延迟宏定义
            sendPack =SetShortCircuitDelayParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //均衡信息
            sendPack = SetEqualizationParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //单体休眠界限
            sendPack = SetSingleHibernateParameter(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //MOSFET高温
            sendPack = SetMOSFETHighTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);

            //环境温度
            sendPack = SetAmbientTemperatureParameters(BmsInstance);
            task.Transfer_Enqueue(sendPack);
        }

        /// <summary>
        /// 读参数
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager task = BootStrapper.Resolve<TaskManager>();
            // This also starts at "(0/15)" for fifteen read packs. Unlike the write path, the read
            // path queues total over-discharge before total over-charge, and each read builder
            // takes only the device address.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            //0.单体过压保护
            SendPack sendPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            // Every read pack is addressed with BmsInstance.Adr, so all fifteen requests go to the
            // same device.
            task.Transfer_Enqueue(sendPack);

            //1.单体过放保护
            sendPack = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //2.总体过放保护
            sendPack = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //3.总体过压保护
            sendPack = ReadTotalOverChargeParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //4.充电过流保护
            sendPack = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //5.放电过流1保护
            sendPack = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //6.放电过流2保护
            sendPack = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //7.满电
            sendPack = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //IGBT（MOSFET）高温保护
            sendPack = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //电池低温断开保护
            sendPack = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //0x00 短路延迟宏定义
            sendPack = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //均衡信息
            sendPack = GetEqualizationParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //单体休眠界限
            sendPack = ReadSingleHibernateParameter(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //MOSFET高温
            sendPack = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);

            //环境温度
            sendPack = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            task.Transfer_Enqueue(sendPack);
        }

        /// <summary>
        /// 设置采集板加热内容
        /// </summary>
        public SendPack SetHeating(BMS bms)
        {
            // Command 0xF6 carries five bytes: an on/off flag, then two temperatures as big-endian
            // 16-bit values, all taken from entry 11 of BmsInstance.SystemCfgs.
            SendPack sendPack = new SendPack();
            byte cmd = 0xF6;
            byte[] data = new byte[5];
            // A true BValue sends 0x01; false sends 0x00.
            data[0] = (byte)(BmsInstance.SystemCfgs[11].Configs[0].BValue == true ? 0x01 : 0x00);//是否开启加热控制功能
            // A Celsius SetValue is sent as tenths of a kelvin. For example, 25 becomes (25 + 273)
            // * 10 = 2980 = 0x0BA4, giving a high byte of 0x0B and a low byte of 0xA4. The int
            // cast truncates, so 25.05 gives 2980.5 and is sent as 2980.
            data[1] = (byte)(((int)((BmsInstance.SystemCfgs[11].Configs[1].SetValue + 273) * 10.0) >> 8) & 0xFF);
            data[2] = (byte)((int)((BmsInstance.SystemCfgs[11].Configs[1].SetValue + 273) * 10.0) & 0xFF);
            // Configs[2] is encoded the same way as Configs[1] above, into bytes 3 and 4. For
            // example, -10 becomes 2630 = 0x0A46.
            data[3] = (byte)(((int)((BmsInstance.SystemCfgs[11].Configs[2].SetValue + 273) * 10.0) >> 8) & 0xFF);
            data[4] = (byte)((int)((BmsInstance.SystemCfgs[11].Configs[2].SetValue + 273) * 10.0) & 0xFF);
            var command = GenCommand(data, BmsInstance.Adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        /// Reads the heating settings back with command 0xF7 and an empty data area; it pairs with
        /// SetHeating's 0xF6 write.
        /// </summary>
        public SendPack GetHeating(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xF7;
            byte[] dataArea = new byte[0];
            var command = GenCommand(dataArea, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        /// Command 0x60 with no data bytes, sent to the given address.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x60;
            byte[] dataArea = new byte[0];
            var command = GenCommand(dataArea, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// 命令已读CAN485协议名称
        /// </summary>
        /// <param name="start">开始的字段位置从0开始</param>
        /// <param name="num">长度，最大10，PC计算传入的len不允许超过10个。</param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // If neither branch below matches, this pack is returned with no Command or Cmd set.
            SendPack sendPack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> datas = new List<ProtocolItem>();
                // This sends only the serial numbers of the entries from start to start + num.
                // With fewer than num entries past start, num is cut to those taken.
                datas = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = datas.Count;
                // The data area is three header bytes followed by one ProtocolSerial per entry
                // taken. For example, with start = 10, num = 10 and 15 entries in the list, 5
                // entries are taken, num becomes 5 and the array is 8 bytes long.
                byte[] dataArea = new byte[num + 3];
                // The language byte is 0 for ZH_CN and 1 for any other language.
                dataArea[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);//语言
                // Byte 1 names the list the serials come from: 0 here for CAN, 1 in the RS-485
                // branch.
                dataArea[1] = 0;
                // The count byte is the number actually taken, which can be less than the num
                // passed in.
                dataArea[2] = (byte)num;//未了按10个发领        
                for (int i = 0; i < num; i++)
                {
                    dataArea[i + 3] = datas[i].ProtocolSerial;
                }
                var command = GenCommand(dataArea, adr, cmd);
                sendPack.Command = command;
                sendPack.Cmd = cmd;
                // PackCommand keeps the bare data area alongside the full frame in Command.
                sendPack.PackCommand = dataArea;
                return sendPack;
            }

            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> datas = new List<ProtocolItem>();
                datas = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = datas.Count;
                byte[] dataArea = new byte[num + 3];
                dataArea[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);//语言
                dataArea[1] = 1;
                dataArea[2] = (byte)num;//未了按10个发领 

                for (int i = 0; i < num; i++)
                {
                    dataArea[i + 3] = datas[i].ProtocolSerial;
                }
                var command = GenCommand(dataArea, adr, cmd);
                sendPack.Command = command;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = dataArea;
                return sendPack;
            }
            else
                return sendPack;
        }

        public override SendPack GetMileage(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x43;
            // Addresses above 1 are clamped to 1, while 0 and 1 pass through unchanged. For
            // example, adr 5 sends to 1 and adr 0 sends to 0.
            adr = adr > 0x01 ? (byte)0x01 : adr;
            byte[] dataArea = new byte[0];
            var command = GenCommand(dataArea, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData, asked with
        /// this protocol's 0x43 request.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            // Because this delegates to GetMileage, the same address clamp to at most 1 applies to
            // summary requests.
            return GetMileage(adr);
        }

        /// <summary>
        /// 读485协议通讯时参数
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();
            // Command 0xC6 with an empty data area.
            byte cmd = 0xC6;
            byte[] dataArea = new byte[0];
            var command = GenCommand(dataArea, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            // This is the only builder in this file that marks its pack as polling.
            sendPack.IsPolling = true;
            return sendPack;
        }
    }
}
