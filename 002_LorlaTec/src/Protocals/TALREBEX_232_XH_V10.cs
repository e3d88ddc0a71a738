/*
 * Builds outgoing request packets for a serial battery-board protocol and queues them for sending.
 * SetParamSetting and GetParamSetting reset the progress text and then enqueue a fixed run of
 * fifteen write or read packets, in order, on the shared TaskManager. The other methods each build
 * one SendPack by passing a command byte, parameter bytes and the device address to GenCommand.
 * Several public overrides map onto command 0xff, whose first parameter byte (0xEA to 0xEF) picks
 * the sub-request. The EC and ED requests append the RandomChar bytes, and EC empties that field
 * once its packet is built. Jiami turns six input bytes into six output bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// bms 协议
    /// </summary>
    public partial class TALREBEX_232_XH_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Writes take their values from the current BMSInstance. The status text starts at 0 of
        /// 15, and exactly fifteen packets follow, so adding or removing a parameter group also
        /// means changing that total.
        /// </summary>
        public override void SetParamSetting()
        {

            // Every packet goes into this one queue, so the device receives the groups in the
            // order they are enqueued below.
            Model.TaskManager TaskManagerInstance = Service.BootStrapper.Resolve<Model.TaskManager>();
            BMSInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            //数据发送 0x05 單顆電池過壓
            Interface.SendPack pack_SingleOverCharge = SetSingleOverChargeParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_SingleOverCharge);

            //数据发送 0x06 單顆電池過放
            Interface.SendPack pack_SingleOverDisCharge = SetSingleOverDisChargeParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_SingleOverDisCharge);

            //数据发送 0x07 電池組過壓
            Interface.SendPack pac_TotalOverCharge = SetTotalOverChargeParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pac_TotalOverCharge);

            //数据发送 0x08 電池組過放
            Interface.SendPack pack_TotalOverDisharge = SetTotalOverDisChargeParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_TotalOverDisharge);

            //数据发送 0x09 充電過流
            Interface.SendPack pack_ChargeOverCurrent = SetChargeOverCurrentParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_ChargeOverCurrent);

            //数据发送 0x0a 放电过流1
            Interface.SendPack pack_SetDisChargeOverCurrent1Parameters = SetDisChargeOverCurrent1Parameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_SetDisChargeOverCurrent1Parameters);

            //数据发送 0x0b 放电过流2
            Interface.SendPack pack_SetDisChargeOverCurrent2Parameters = SetDisChargeOverCurrent2Parameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_SetDisChargeOverCurrent2Parameters);

            //数据发送 0x0D 充满和电池报警
            Interface.SendPack pack_FullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_FullParametersAndBatteryAlarm);
            //数据发送 0x0E 电池高温1和2
            Interface.SendPack pack_BatteryHighTemperature = SetBatteryHighTemperatureParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_BatteryHighTemperature);

            //数据发送 0x0F 电池低温
            Interface.SendPack pack_BatteryLowTemperature = SetBatteryLowTemperatureParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_BatteryLowTemperature);

            //数据发送 0x10 短路延时
            Interface.SendPack pack_ShortCircuitDelay = SetShortCircuitDelayParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_ShortCircuitDelay);

            //数据发送 0x11 均衡
            Interface.SendPack pack_EqualizationParameters = SetEqualizationParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_EqualizationParameters);

            //数据发送 0x16 单体休眠
            Interface.SendPack pack_SingleHibernateParameter = SetSingleHibernateParameter(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_SingleHibernateParameter);

            //数据发送 0x19 MOS温度过高
            Interface.SendPack pac_MOSFETHighTemperature = SetMOSFETHighTemperatureParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pac_MOSFETHighTemperature);

            //数据发送 0x1A 环境温度过低
            Interface.SendPack pack_AmbientTemperature = SetAmbientTemperatureParameters(BMSInstance);
            TaskManagerInstance.Transfer_Enqueue(pack_AmbientTemperature);
        }

        /// <summary>
        /// Reads need only the address, so no parameter values are packed. The total over-discharge
        /// read is queued before the total over-charge read, the reverse of the write order. There
        /// are again fifteen packets, to match the 0 of 15 status text.
        /// </summary>
        public override void GetParamSetting()
        {

            Model.TaskManager TaskManagerInstance = Service.BootStrapper.Resolve<Model.TaskManager>();
            BMSInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            //数据发送 0x05 单节电池过压
            Interface.SendPack pack_SingleOverCharge = ReadSingleOverChargeParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_SingleOverCharge);

            //数据发送 0x06 单节电池过放
            Interface.SendPack pack_SingleOverDisCharge = ReadSingleOverDisChargeParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_SingleOverDisCharge);

            //数据发送 总电压过高过低
            Interface.SendPack pack_TotalOverDisChargeParameters = ReadTotalOverDisChargeParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_TotalOverDisChargeParameters);

            //数据发送 总电压过高
            Interface.SendPack pack_TotalOverChargeParameters = ReadTotalOverChargeParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_TotalOverChargeParameters);

            //数据发送 充电过流
            Interface.SendPack pack_ChargeOverCurrentParameters = ReadChargeOverCurrentParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_ChargeOverCurrentParameters);

            //数据发送 0x0a 放电过流1
            Interface.SendPack pack_DisChargeOverCurrent1Parameters = ReadDisChargeOverCurrent1Parameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_DisChargeOverCurrent1Parameters);

            //数据发送 0x0b 放电过流2
            Interface.SendPack pack_DisChargeOverCurrent2Parameters = ReadDisChargeOverCurrent2Parameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_DisChargeOverCurrent2Parameters);

            //数据发送 0x0D 充满和电池报警
            Interface.SendPack pack_FullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_FullParametersAndBatteryAlarm);
            //数据发送 0x0E 电池高温1和2
            Interface.SendPack pack_BatteryHighTemperature = ReadBatteryHighTemperatureParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_BatteryHighTemperature);

            //数据发送 0x0F 电池低温
            Interface.SendPack pack_BatteryLowTemperature = ReadBatteryLowTemperatureParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_BatteryLowTemperature);

            //数据发送 0x10 短路延时
            Interface.SendPack pack_ShortCircuitDelay = ReadShortCircuitDelayParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_ShortCircuitDelay);

            //数据发送 0x11 均衡
            Interface.SendPack pack_EqualizationParameters = GetEqualizationParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_EqualizationParameters);

            //数据发送 0x16 单体休眠
            Interface.SendPack pack_SingleHibernateParameter = ReadSingleHibernateParameter(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_SingleHibernateParameter);

            //数据发送 0x19 MOS温度过高
            Interface.SendPack pack_MOSFETHighTemperature = ReadMOSFETHighTemperatureParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_MOSFETHighTemperature);

            //数据发送 0x1A 环境温度过低
            Interface.SendPack pack_AmbientTemperature = ReadAmbientTemperatureParameters(BMSInstance.Adr);
            TaskManagerInstance.Transfer_Enqueue(pack_AmbientTemperature);
        }

        /// <summary>
        /// Command 0x60 is sent with an empty parameter array, so the frame holds only the address
        /// and the command.
        /// </summary>
        public override Interface.SendPack GetProtocolSerials(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();

            byte cmd = 0x60;

            byte[] command = GenCommand(new byte[0], adr, cmd);

            pack.Command = command;
            pack.Cmd = (byte)cmd;

            return pack;
        }

        /// <summary>
        /// The parameter layout is: byte 0 is the language (0 for ZH_CN, 1 for any other), byte 1
        /// is the bus (0 for CAN, 1 for 485), byte 2 is the count, and then one ProtocolSerial byte
        /// for each item.
        /// </summary>
        public override Interface.SendPack GetProtocolNames(Model.Setting.LanguageTypeEnum language, Model.Setting.ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            Interface.SendPack pack = new Interface.SendPack();
            byte cmd = 0x61;
            if (protocolType == Model.Setting.ProtocolTypeEnum.CAN && num > 0)
            {
                List<Model.Setting.ProtocolItem> tmp_CAN = new List<Model.Setting.ProtocolItem>();
                // The list may hold fewer than num items after start, so num is cut to the items
                // taken.
                tmp_CAN = BMSInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // For example, start = 2 and num = 5 on a list of 4 items skips 2 and takes 2, so
                // num becomes 2 and param has 5 bytes.
                num = tmp_CAN.Count;
                byte[] param = new byte[num + 3];
                param[0] = (byte)((language == Model.Setting.LanguageTypeEnum.ZH_CN) ? 0 : 1);
                param[1] = 0;
                // The count is stored as a single byte taken from the trimmed num, so it always
                // matches the serial bytes that follow.
                param[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    param[i + 3] = tmp_CAN[i].ProtocolSerial;
                }

                byte[] command = GenCommand(param, adr, cmd);

                pack.Command = command;
                pack.Cmd = (byte)cmd;
                // PackCommand keeps the unframed parameter bytes next to the framed Command.
                pack.PackCommand = param;
                return pack;
            }
            else if (protocolType == Model.Setting.ProtocolTypeEnum._485 && num > 0)
            {
                List<Model.Setting.ProtocolItem> tmp_485 = new List<Model.Setting.ProtocolItem>();
                tmp_485 = BMSInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = tmp_485.Count;
                byte[] param = new byte[num + 3];
                param[0] = (byte)((language == Model.Setting.LanguageTypeEnum.ZH_CN) ? 0 : 1);
                param[1] = 1;
                param[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    param[i + 3] = tmp_485[i].ProtocolSerial;
                }

                byte[] command = GenCommand(param, adr, cmd);

                pack.Command = command;
                pack.Cmd = (byte)cmd;
                pack.PackCommand = param;
                return pack;
            }
            else
            {
                // Reached when num is zero or negative, or when the type is neither CAN nor 485.
                // The pack is returned with Command and Cmd left at their defaults.
                return pack;
            }
        }

        /// <summary>
        /// Command 0xC6 has no parameters. It is the only packet in this file marked IsPolling.
        /// </summary>
        public override Interface.SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();

            byte cmd = 0xc6;

            byte[] command = GenCommand(new byte[0], adr, cmd);

            pack.Command = command;
            pack.Cmd = cmd;
            pack.IsPolling = true;

            return pack;
        }

        /// <summary>
        /// The overrides route onto 0xff sub-codes: satellite count uses EF, set mileage uses EE,
        /// get mileage uses ED, cloud key uses EC, small-current calibration uses EB, and MCU info
        /// uses EA.
        /// </summary>
        public override Interface.SendPack GetSatelliteNumOfBoard(byte adr)
        {
            return GetTestMode_EF(adr);
        }
        public override Interface.SendPack SetMileage(Model.BMS bms)
        {
            return SetTestMode_EE(bms);
        }

        public override Interface.SendPack GetMileage(byte adr)
        {
            return GetTestMode_ED(adr);
        }
        public override Interface.SendPack GetCloudKey(byte adr)
        {
            return GetTestMode_EC(adr);
        }

        public override Interface.SendPack GetCalibrateSmallCurrent(byte adr)
        {
            return GetTestMode_EB(adr);
        }

        public override Interface.SendPack GetMCUInfo(byte adr)
        {
            return GetTestMode_EA(adr);
        }

        
        /// <summary>
        /// 获取MCU芯片和版本
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        private Interface.SendPack GetTestMode_EA(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();

            // All of these test-mode requests share command byte 0xff. Cmd alone therefore cannot
            // tell EA to EF apart; only the first parameter byte differs.
            byte cmd = 0xff;

            byte[] param = new byte[] { 0xea };

            byte[] command = GenCommand(param, adr, cmd);

            pack.Command = command;
            pack.Cmd = cmd;

            return pack;
        }

        /// <summary>
        /// 电流的小数位数
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        private Interface.SendPack GetTestMode_EB(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();

            byte cmd = 0xff;

            byte[] param = new byte[] { 0xeb };

            byte[] command = GenCommand(param, adr, cmd);

            pack.Command = command;
            pack.Cmd = cmd;

            return pack;
        }

        /// <summary>
        /// 云端密钥
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        private Interface.SendPack GetTestMode_EC(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();

            byte cmd = 0xff;

            // The buffer is one byte longer than RandomChar. When RandomChar is empty, the packet
            // carries only the 0xEC sub-code.
            byte[] param = new byte[RandomChar.Length + 1];

            param[0] = 0xec;

            Array.Copy(RandomChar, 0, param, 1, RandomChar.Length);

            // param already holds its own copy of the key bytes, so clearing RandomChar after this
            // point does not change this packet. A later EC request sends only 0xEC until
            // RandomChar is filled again.
            byte[] command = GenCommand(param, adr, cmd);

            //清除密钥
            RandomChar = new byte[0];

            pack.Command = command;
            pack.Cmd = cmd;

            return pack;
        }

        /// <summary>
        /// 获取续航
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        private Interface.SendPack GetTestMode_ED(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();

            byte cmd = 0xff;

            // Like EC, this appends RandomChar, but it leaves the field unchanged. An ED request
            // built after an EC request therefore carries no key bytes.
            byte[] param = new byte[RandomChar.Length + 1];

            param[0] = 0xed;

            Array.Copy(RandomChar, 0, param, 1, RandomChar.Length);

            byte[] command = GenCommand(param, adr, cmd);

            pack.Command = command;
            pack.Cmd = (byte)cmd;

            return pack;
        }

        /// <summary>
        /// 设置通讯阈值
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        private Interface.SendPack SetTestMode_EE(Model.BMS bms)
        {
            Interface.SendPack pack = new Interface.SendPack();

            byte cmd = 0xff;

            // Only the low 16 bits of the threshold are sent, high byte first. For example, 0x1234
            // is sent as 0x12, 0x34. The value is the one the last 0xEF reply gave, while the
            // address comes from the bms argument.
            byte[] param = new byte[]{ 0xee,
                (byte)(CommunicationAntiTheftThreshold>>8),(byte)(CommunicationAntiTheftThreshold >>0)};

            // Only the address is read from bms. The threshold value comes from the
            // CommunicationAntiTheftThreshold field, not from the argument.
            byte[] command = GenCommand(param, bms.Adr, cmd);

            pack.Command = command;
            pack.Cmd = (byte)cmd;

            return pack;
        }

        /// <summary>
        /// 获取定位星数
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        private Interface.SendPack GetTestMode_EF(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();

            byte cmd = 0xff;

            byte[] param = new byte[] { 0xef};

            byte[] command = GenCommand(param, adr, cmd);

            pack.Command = command;
            pack.Cmd = cmd;

            return pack;
        }

        /// <summary>
        /// 云平台加密
        /// </summary>
        /// <param name="mingma"></param>
        /// <returns></returns>
        private static List<byte> Jiami(byte[] mingma)
        {
            // Input shorter than six bytes gives null, so callers must check the result. Bytes
            // after index 5 are ignored.
            if (mingma.Length < 6)
            {
                return null;
            }
            // A remainder of 0 is mapped to 3, so a is always 1, 2 or 3.
            int a = mingma[2] % 3;
            if (a == 0)
            {
                a = 3;
            }
            // A remainder of 0 is mapped to 2, not 4, so b is always 1, 2 or 3.
            int b = mingma[5] % 4;
            if (b == 0)
            {
                b = 2;
            }
            List<byte> tmp = new List<byte>();
            for (int i = 0; i < 6; i++)
            {
                byte pack = 0x00;
                // Because b is 1 to 3, this branch hits exactly one index among 2, 3 and 4. That
                // position gets an absolute difference instead of a sum.
                if (b + 1 == i)
                {
                    // The partner index wraps by subtracting 5, not 6, so 6 maps to 1, 7 to 2 and
                    // 8 to 3. Index 0 is therefore never used as a partner. The absolute
                    // difference is 0 to 255, so it fits a byte.
                    pack = (byte)(Math.Abs(mingma[i] - mingma[((i + b) > 5) ? (i + b - 5) : (i + b)]));
                }
                else
                {
                    // Odd positions pair with the byte b steps ahead, and even positions with the
                    // byte a steps ahead.
                    if ((i % 2) != 0)
                    {
                        // The byte cast keeps only the low 8 bits of the sum. For example, 200 +
                        // 100 = 300 becomes 44 (0x2C).
                        pack = (byte)(mingma[i] + mingma[((i + b) > 5) ? (i + b - 5) : (i + b)]);
                    }
                    else
                    {
                        pack = (byte)(mingma[i] + mingma[((i + a) > 5) ? (i + a - 5) : (i + a)]);
                    }
                }
                // Values 0x00 to 0x23 are shifted to 0x30 to 0x53. Values 0x7E to 0xFF drop to
                // 0x24 to 0xA5. Values 0x24 to 0x7D pass through unchanged.
                if (pack <= 0x23 && pack >= 0)
                {
                    pack = (byte)(pack + 0x30);
                }
                else if (pack > 0x7d)
                {
                    pack = (byte)(pack - 0x5a);
                }
                tmp.Add(pack);
            }
            // Worked example: input {1,2,5,3,4,7} gives a = 2 and b = 3. Index 0: 1 + 5 = 6. Index
            // 1: 2 + 4 = 6. Index 2: 5 + 4 = 9. Index 3: 3 + 2 = 5. Index 4 takes the difference,
            // |4 − 5| = 1. Index 5: 7 + 3 = 10. After the shift, the output is {0x36, 0x36, 0x39,
            // 0x35, 0x31, 0x3A}.
            return tmp;
        }
    }
}
