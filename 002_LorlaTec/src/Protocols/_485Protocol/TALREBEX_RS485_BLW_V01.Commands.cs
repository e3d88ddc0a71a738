/*
 * Builds the outgoing RS485 command packets for one battery management unit under this protocol
 * version, and queues whole parameter write and read batches. SetParamSetting and GetParamSetting
 * each set a localized progress text on the shared BmsInstance, then build fifteen packets with
 * the class's per-group builders and enqueue them on the TaskManager resolved from BootStrapper.
 * Each remaining method wraps a payload, the target address and a command byte through GenCommand
 * into a SendPack whose Cmd records that same byte. IP, board interval and mileage settings come
 * from fixed indexes into BmsInstance.SystemCfgs.
 */
using LorlaTec.Abstract;
using LorlaTec.Converter;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// PACE BLW协议版本 V01
    /// </summary>
    public partial class TALREBEX_RS485_BP_BLW_V01 : RS485Protocal
    {
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();

            // The "(0/15)" suffix matches the fifteen packets enqueued below, so the counter
            // starts at zero before any write is queued.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            #region 1. 单体过压参数设置

            // Packets are enqueued in the numbered order of the regions, one builder call per
            // parameter group; each write builder receives the whole BmsInstance rather than just
            // its address.
            SendPack singleOverCharge = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(singleOverCharge);

            #endregion

            #region 2. 单体过放参数设置

            SendPack singleOverDisCharge = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(singleOverDisCharge);

            #endregion

            #region 3. 组总压过压参数设置

            SendPack totalOverCharge = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalOverCharge);

            #endregion

            #region 4. 组总压过放参数设置

            SendPack totalOverDisCharge = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalOverDisCharge);

            #endregion

            #region 5. 过流保护参数设置
            SendPack chargeOverCurrent = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(chargeOverCurrent);
            #endregion

            #region 6. 放电过流1参数设置
            SendPack disChargeOverCurrent1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(disChargeOverCurrent1);
            #endregion

            #region 7. 放电过流2参数设置
            SendPack disChargeOverCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(disChargeOverCurrent2);
            #endregion

            #region 8. 充满判定 电池报警
            SendPack fullPara = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(fullPara);
            #endregion

            #region 9. 电池高温参数设置
            SendPack batHighTemperature = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batHighTemperature);
            #endregion

            #region 10. 电池低温参数设置
            SendPack batLowTemperature = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batLowTemperature);
            #endregion

            #region 11. 短路延时参数设置
            SendPack shortCircuitDelay = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(shortCircuitDelay);
            #endregion

            #region 12. 均衡参数设置
            SendPack equalization = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(equalization);
            #endregion

            #region 13. 断线休眠参数设置
            SendPack singleHibernate = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(singleHibernate);
            #endregion

            #region 14. MOSFET高温参数设置
            SendPack mosFETHighTemperature = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(mosFETHighTemperature);
            #endregion

            #region 15. 环境温度参数
            SendPack ambientTemperature = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ambientTemperature);
            #endregion
        }

        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();

            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            #region 1. 单体过压参数设置

            // Read builders are given only BmsInstance.Adr, unlike the write builders in
            // SetParamSetting, which receive the full instance.
            SendPack singleOverCharge = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singleOverCharge);

            #endregion

            #region 2. 单体过放参数设置

            SendPack singleOverDisCharge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singleOverDisCharge);

            #endregion

            #region 3. 组总压过放参数设置

            // The read order differs from the write order here: total over-discharge is queued
            // before total over-charge, while SetParamSetting writes over-charge first.
            SendPack totalOverDisCharge = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalOverDisCharge);

            #endregion

            #region 4. 组总压过压参数设置

            SendPack totalOverCharge = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalOverCharge);

            #endregion

            #region 5. 充电过流参数设置

            SendPack chargeOverCurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(chargeOverCurrent);

            #endregion

            #region 6. 放电过流1参数设置

            SendPack disChargeOverCurrent1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(disChargeOverCurrent1);

            #endregion

            #region 7. 放电过流2参数设置

            SendPack disChargeOverCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(disChargeOverCurrent2);

            #endregion

            #region 8. 充满判定 电池报警

            SendPack fullPara = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(fullPara);

            #endregion

            #region 9. 电池高温参数设置

            SendPack batHighTemperature = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(batHighTemperature);

            #endregion

            #region 10. 电池低温参数设置

            SendPack batLowTemperature = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(batLowTemperature);
            #endregion

            #region 11. 短路延时参数设置

            SendPack shortCircuitDelay = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(shortCircuitDelay);

            #endregion

            #region 12. 均衡参数设置
            // The equalization read builder is named with a Get prefix, unlike its siblings, but
            // is called the same way with only the address.
            SendPack equalization = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(equalization);

            #endregion

            #region 13. 断线休眠参数设置

            SendPack singleHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singleHibernate);
            #endregion

            #region 14. MOSFET高温参数设置

            SendPack mosFETHighTemperature = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(mosFETHighTemperature);

            #endregion

            #region 15. 环境温度参数

            SendPack ambientTemperature = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ambientTemperature);

            #endregion
        }

        public override SendPack GetProtocolSerials(byte adr)
        {
            // The packet has an empty payload and command byte 0, so only the address and command
            // code reach GenCommand.
            SendPack sendPack = new SendPack();
            byte startindex = 0;

            byte[] command = GenCommand(new byte[] { }, adr, startindex);
            sendPack.Command = command;
            sendPack.Cmd = startindex;
            return sendPack;
        }

        /// <summary>
        /// Language, protocolType, start and end are not used, so this returns the same packet as
        /// GetProtocolSerials for a given address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendPack = new SendPack();
            byte startindex = 0;

            byte[] command = GenCommand(new byte[] { }, adr, startindex);
            sendPack.Command = command;
            sendPack.Cmd = startindex;
            return sendPack;
        }

        public override SendPack SetIPParameter(BMS Instance)
        {
            SendPack ipPack = new SendPack();

            // The flag in SystemCfgs[8].Configs[0] chooses between two command codes, 0xFA when
            // true and 0xCC when false; GetIPParameter uses the same flag to choose 0xFB or 0xCD.
            byte cmd = (Instance.SystemCfgs[8].Configs[0].BValue ? (byte)0xFA : (byte)0xCC);
            string url = Instance.SystemCfgs[8].Configs[1].SetStrValue;
            string port = Instance.SystemCfgs[8].Configs[2].SetStrValue;
            // The URL field is padded with NUL characters to 40 characters; a string that is
            // already 40 or longer is left as is, so the payload then grows past the padded size.
            if (url.Length < 40)
            {
                url = url.PadRight(40, '\0');
            }
            // The port is padded the same way to 6 characters; for example a four-character port
            // gains two NULs, and with an 11-character URL the payload is 40 + 6 = 46 bytes.
            if (port.Length < 6)
            {
                port = port.PadRight(6, '\0');
            }
            // Encoding.ASCII produces one byte per character, so the padded lengths become byte
            // counts; characters outside ASCII are replaced with '?'.
            byte[] portArray = Encoding.ASCII.GetBytes(port);
            byte[] urlArray = Encoding.ASCII.GetBytes(url);
            // The payload order is the URL bytes first, then the port bytes.
            List<byte> dataList = new List<byte>();
            dataList.AddRange(urlArray);
            dataList.AddRange(portArray);
            byte[] command = GenCommand(dataList.ToArray(), Instance.Adr, cmd);
            ipPack.Command = command;
            ipPack.Cmd = cmd;
            return ipPack;
        }

        public override SendPack GetIPParameter(byte adr)
        {
            SendPack ipPack = new SendPack();
            // The command byte depends on the flag stored in BmsInstance, not on anything tied to
            // the adr argument, so it follows the currently loaded settings.
            byte cmd = (BmsInstance.SystemCfgs[8].Configs[0].BValue ? (byte)0xFB : (byte)0xCD);
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            ipPack.Command = command;
            ipPack.Cmd = cmd;
            return ipPack;
        }

        public override SendPack SetSendIntervalOfBoard(BMS Instance)
        {
            SendPack sendPack = new SendPack();
            // Command 0xF6 writes the board intervals; GetSendIntervalOfBoard reads them back with
            // 0xF7.
            byte startindex = 0xF6;
            // Three values from SystemCfgs[9] are each cast to int and split high byte then low
            // byte, giving a six-byte big-endian payload; for example 300 becomes 0x01, 0x2C. Only
            // the low 16 bits of each value are sent, so anything above 65535 loses its upper
            // bits.
            var dataByte = new byte[]
            {
                (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue >> 8),
                (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue),
                (byte)((int)Instance.SystemCfgs[9].Configs[1].SetValue >> 8),
                (byte)((int)Instance.SystemCfgs[9].Configs[1].SetValue),
                (byte)((int)Instance.SystemCfgs[9].Configs[2].SetValue >> 8),
                (byte)((int)Instance.SystemCfgs[9].Configs[2].SetValue),
            };
            byte[] command = GenCommand(dataByte, Instance.Adr, startindex);
            sendPack.Command = command;
            sendPack.Cmd = startindex;
            return sendPack;
        }

        public override SendPack GetSendIntervalOfBoard(byte adr)
        {
            SendPack sendPack = new SendPack();

            // Read request with an empty payload; the matching write uses 0xF6.
            byte startindex = 0xF7;
            byte[] command = GenCommand(new byte[] { }, adr, startindex);
            sendPack.Command = command;
            sendPack.Cmd = startindex;
            return sendPack;
        }

        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            SendPack sendPack = new SendPack();

            // Command 0xF5 requests the satellite count with an empty payload; no setter for it
            // appears alongside the other pairs.
            byte startindex = 0xF5;
            byte[] command = GenCommand(new byte[] { }, adr, startindex);
            sendPack.Command = command;
            sendPack.Cmd = startindex;
            return sendPack;
        }

        public override SendPack SetMileage(BMS Instance)
        {
            SendPack sendPack = new SendPack();
            // Command 0xF8 writes the mileage, read back by GetMileage with 0xF9.
            byte startindex = 0xF8;
            // The single value from SystemCfgs[11].Configs[0] is sent as two bytes, high then low,
            // so only its low 16 bits survive; for example 1000 becomes 0x03, 0xE8.
            var dataByte = new byte[]
            {
                (byte)((int)Instance.SystemCfgs[11].Configs[0].SetValue >> 8),
                (byte)((int)Instance.SystemCfgs[11].Configs[0].SetValue),
            };
            byte[] command = GenCommand(dataByte, Instance.Adr, startindex);
            sendPack.Command = command;
            sendPack.Cmd = startindex;
            return sendPack;
        }

        public override SendPack GetMileage(byte adr)
        {
            SendPack sendPack = new SendPack();

            // Read request with an empty payload, paired with the 0xF8 write in SetMileage.
            byte startindex = 0xF9;
            byte[] command = GenCommand(new byte[] { }, adr, startindex);
            sendPack.Command = command;
            sendPack.Cmd = startindex;
            return sendPack;
        }

        /// <summary>
        /// 15S没有获取固件版本的指令，返回null
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Callers get null rather than a SendPack, so code that enqueues or reads the result
            // has to handle the missing packet.
            return null;
        }
    }
}
