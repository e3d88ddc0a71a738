/*
 * Builds the request packets this RS232 battery-management protocol sends to read or write the
 * device's protection parameters and to list its supported protocols. SetParamSetting and
 * GetParamSetting resolve the shared TaskManager and queue 15 packets each, one per parameter
 * group, in a fixed order; the order of the Transfer_Enqueue calls is the order in which the
 * requests are queued. Write packets are built from the values held on BmsInstance, while read
 * packets need only its address Adr. GetProtocolSerials and GetProtocolNames instead return a
 * single SendPack, framed by GenCommand under command byte 0x60 or 0x61, for the caller to send.
 */
using LorlaTec.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PND_V11 : Abstract.RS232Protocal
    {
        public override int ModbusPolling()
        {
            throw new NotImplementedException();
        }

        #region 写协议
        /// <summary>
        /// 电池参数设置
        /// </summary>
        public override void SetParamSetting()
        {

            // Every packet below goes into the queue of this one resolved TaskManager, so the
            // device receives the parameter groups in the order they are enqueued here.
            var taskManager = BootStrapper.Resolve<TaskManager>();

            // The progress text is the localized "Writing" label plus "(0/15)"; the 15 matches the
            // number of packets this method enqueues, so adding or removing a group means changing
            // this count too.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            //设置单充温度保护
            SendPack setSingleOverChargeParameters = SetSingleOverChargeParameters(BmsInstance);
            // Each Set builder takes the whole BmsInstance because it reads the values to send
            // from it, and it must be called after those values are filled in. The packet is built
            // at once, so it carries the values present at this moment.
            taskManager.Transfer_Enqueue(setSingleOverChargeParameters);


            //设置单放温度保护
            SendPack setSingleOverDisChargeParameters = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(setSingleOverDisChargeParameters);

            ////设置整组充电温度保护
            SendPack setTotalOverChargeParameters = SetTotalOverChargeParameters(BmsInstance);
            // The whole-pack charge group is written before the whole-pack discharge group here,
            // while GetParamSetting reads them in the opposite order.
            taskManager.Transfer_Enqueue(setTotalOverChargeParameters);


            //设置整个放电温度保护
            SendPack setTotalOverDisChargeParameters = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(setTotalOverDisChargeParameters);



            //设置充电过流(2022-4-27转译为过零流)
            SendPack setChargeOverCurrentParameters = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(setChargeOverCurrentParameters);


            //设置放电过流1
            SendPack setDisChargeOverCurrent1Parameters = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(setDisChargeOverCurrent1Parameters);


            //设置放电过流2
            SendPack setDisChargeOverCurrent2Parameters = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(setDisChargeOverCurrent2Parameters);


            //设置满充满放告警
            SendPack setSetFullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            // One packet carries both the full-charge/full-discharge values and the battery alarm
            // values, so it counts as one of the 15 steps.
            taskManager.Transfer_Enqueue(setSetFullParametersAndBatteryAlarm);

            //设置电池高温告警
            SendPack setSetBatteryHighTemperatureParameters = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(setSetBatteryHighTemperatureParameters);


            //设置电池低温告警
            SendPack setBatteryLowTemperatureParameters = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(setBatteryLowTemperatureParameters);


            //设置短路保护参数
            SendPack setShortCircuitDelayParameters = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(setShortCircuitDelayParameters);


            //设置均衡开启压差值指令
            SendPack setEqualizationParameter = SetEqualizationParameters(BmsInstance);
            // The equalization, sleep-time, MOSFET and ambient groups are queued last, after all
            // protection and alarm groups.
            taskManager.Transfer_Enqueue(setEqualizationParameter);

            //设置休眠时间
            SendPack hibernateParameter = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(hibernateParameter);



            //设置MOSFET 高温率
            SendPack setMOSFETHighTemperatureParameters = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(setMOSFETHighTemperatureParameters);


            //设置环境温度
            SendPack setAmbientTemperatureParameters = SetAmbientTemperatureParameters(BmsInstance);
            // No packet is sent from here; the method returns as soon as the last packet is
            // queued.
            taskManager.Transfer_Enqueue(setAmbientTemperatureParameters);
        }
        #endregion
        #region 读协议
        /// <summary>
        /// Read counterpart of SetParamSetting: it queues the same 15 parameter groups, but each
        /// request carries only the device address, because a read has no values to send.
        /// </summary>
        public override void GetParamSetting()
        {

            var taskManager = BootStrapper.Resolve<TaskManager>();

            // Same "(0/15)" progress format as the write path, with the localized "Reading" label.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            //读取单充温度保护
            SendPack readSingleOverChargeParameters = ReadSingleOverChargeParameters(BmsInstance.Adr);
            // Every read builder receives BmsInstance.Adr, so all 15 requests go to the address
            // current when this method runs.
            taskManager.Transfer_Enqueue(readSingleOverChargeParameters);


            //读取单放温度保护
            SendPack readSingleOverDisChargeParameters = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSingleOverDisChargeParameters);

            //读取整组放电温度保护
            SendPack readTotalOverDisChargeParameters = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            // Here the whole-pack discharge group is queued before the whole-pack charge group,
            // the reverse of the write order in SetParamSetting.
            taskManager.Transfer_Enqueue(readTotalOverDisChargeParameters);


            ////读取整组充电温度保护
            SendPack readTotalOverChargeParameters = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readTotalOverChargeParameters);



            //读取充电过流
            SendPack readChargeOverCurrentParameters = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readChargeOverCurrentParameters);



            //读取放电过流1
            SendPack readDisChargeOverCurrent1Parameters = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDisChargeOverCurrent1Parameters);


            //读取放电过流2
            SendPack readDisChargeOverCurrent2Parameters = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readDisChargeOverCurrent2Parameters);



            //读取满充满放电告警
            SendPack readSetFullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSetFullParametersAndBatteryAlarm);

            //读取电池高温告警
            SendPack readSetBatteryHighTemperatureParameters = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readSetBatteryHighTemperatureParameters);


            //读取电池低温告警
            SendPack readBatteryLowTemperatureParameters = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readBatteryLowTemperatureParameters);


            //读取短路保护
            SendPack readShortCircuitDelayParameters = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readShortCircuitDelayParameters);


            //读取均衡开启压差值指令
            SendPack getEqualizationParameter = GetEqualizationParameters(BmsInstance.Adr);
            // This read uses a Get-prefixed builder, unlike the Read-prefixed calls around it; it
            // is still queued like the others.
            taskManager.Transfer_Enqueue(getEqualizationParameter);
            //读取休眠时间
            SendPack readHibernateParameter = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readHibernateParameter);



            //读取MOSFET 高温率
            SendPack readMOSFETHighTemperatureParameters = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readMOSFETHighTemperatureParameters);


            //读取环境温度
            SendPack readAmbientTemperatureParameters = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            // As in the write path, the ambient temperature request is the fifteenth and last one
            // queued.
            taskManager.Transfer_Enqueue(readAmbientTemperatureParameters);

        }
        #endregion


        /// <summary>
        /// 获取协议串
        /// </summary>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Only Command and Cmd are filled here; PackCommand stays unset because the request
            // has no payload.
            SendPack sendPack = new SendPack();
            // 0x60 is the command byte for the protocol-serials request, and GetProtocolNames uses
            // 0x61.
            byte cmd = 0x60;
            // An empty payload is passed, so GenCommand frames only the address and command byte.
            byte[] commands = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = commands;
            // Cmd keeps the raw command byte next to the framed bytes in Command.
            sendPack.Cmd = cmd;

            return sendPack;
        }

        /// <summary>
        /// 读协议选择
        /// </summary>
        /// <param name="protocolType">协议类型(0:CAN 1:RS485)</param>
        /// <param name="num">读取的数量</param>
        /// <param name="start">从第几个开始读</param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // This pack is returned unchanged, without Command or Cmd set, when num is zero or
            // negative or when protocolType is neither CAN nor _485.
            SendPack sendPack = new SendPack();
            byte cmd = 0x61;

            // num is checked before the list is trimmed, so a start past the end of the list still
            // takes this branch and ends with num == 0.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // Skip/Take returns fewer than num items when start + num runs past the end of the
                // CAN list, and num is then cut to that count.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // Example: with 10 CAN items, start = 8 and num = 5, Skip/Take gives items 8 and
                // 9, so num becomes 2 and datas holds 5 bytes: [language, 0x00, 2, serial8,
                // serial9].
                num = list.Count;
                // The payload is three header bytes followed by one byte per protocol serial.
                byte[] datas = new byte[num + 3];
                // Byte 0 selects the language: 0 for ZH_CN and 1 for any other language.
                datas[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // Byte 1 is 0x00 for the CAN list; the RS485 branch puts 0x01 here.
                datas[1] = 0x00;
                // The cast keeps only the low byte of num, so a count above 255 would wrap (300
                // gives 44), while every serial is still copied into the payload.
                datas[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    // The serials start at offset 3, right after the header, in list order.
                    datas[i + 3] = list[i].ProtocolSerial;
                }
                byte[] commands = GenCommand(datas, adr, cmd);
                sendPack.Command = commands;
                sendPack.Cmd = cmd;
                // PackCommand keeps the unframed payload next to the framed Command.
                sendPack.PackCommand = datas;

                return sendPack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // As in the CAN branch, num is cut to the items taken.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                // Trimmed the same way as the CAN branch, so the count byte below always matches
                // the number of serials copied.
                num = list.Count;
                byte[] datas = new byte[num + 3];
                datas[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // 0x01 marks the request as being about the RS485 list; the rest of the layout is
                // the same as the CAN branch.
                datas[1] = 0x01;
                datas[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    datas[i + 3] = list[i].ProtocolSerial;
                }
                // The same command byte 0x61 frames both branches, so only byte 1 of the payload
                // tells the CAN request from the RS485 request.
                byte[] commands = GenCommand(datas, adr, cmd);
                sendPack.Command = commands;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = datas;
                return sendPack;
            }
            else
                return sendPack;
        }


        /// <summary>
        /// 获取特殊指令
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetSpecialPara(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取焊点收集板状态
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetSoldershtsStatus(byte adr)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        ///写焊点收集板状态
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public override SendPack SetSoldershtsStatus(BMS bms)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 查询标定参数功能
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetCalibrationParameters(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 写标定参数(目前版本关于采集电压，电流值的前两位（主要指大功率）)
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public override SendPack SetCalibrationParameters(BMS bms)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 设置欠压脱离保护恢复电压
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public override SendPack SetLowBatteryCutOffParameters(BMS bms)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 读欠压脱离保护恢复电压
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetLowBatteryCutOffParameters(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 设置过充复位电压
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public override SendPack SetHighBatteryCutOffParameters(BMS bms)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 读过充复位电压
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetHighBatteryCutOffParameters(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 通信模块IP写地址
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public override SendPack SetIPParameter(BMS bms)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 通信模块IP读地址
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetIPParameter(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 测试板发送信息时间间隔写入
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public override SendPack SetSendIntervalOfBoard(BMS bms)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 测试板发送信息时间间隔读取
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetSendIntervalOfBoard(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 测试板发送卫星数读取
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 设置续航时间
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public override SendPack SetMileage(BMS bms)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 读取续航时间
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetMileage(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetCloudKey(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetCloudKey(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetCalibrateSmallCurrent(byte adr)
        {
            throw new NotImplementedException();
        }

        public override int Connect(int canindex, int baudrate)
        {
            throw new NotImplementedException();
        }

        public override int CANPolling(uint id)
        {
            throw new NotImplementedException();
        }

        public override void AnalyseData(Enums.CAN_OBJ rPack)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// 读取软件版本信息
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Returns null rather than a SendPack, so callers of this override get no packet and
            // must check for null before using the result.
            return null;
        }

        public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }
        public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetMCUInfo(byte adr)
        {
            throw new NotImplementedException();
        }
    }
}
