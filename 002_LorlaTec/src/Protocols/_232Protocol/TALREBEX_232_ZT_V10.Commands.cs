/*
 * Builds the command packets for reading and writing the battery management settings on this RS232
 * protocol, and queues the parameter packets for sending. SetParamSetting and GetParamSetting each
 * take a TaskManager from BootStrapper, set BmsInstance.ReadStatu to a localized progress text
 * starting at "(0/15)", then build fifteen SendPacks and hand them to Transfer_Enqueue in a fixed
 * order. The other three methods each return a single packet. They pass a payload, the device
 * address and a command byte to GenCommand, then store the framed bytes in Command and the command
 * byte in Cmd.
 */
using LorlaTec.Abstract;
using LorlaTec.Converter;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// TALREBEX_232_ZT V1.0
    /// </summary>
    public partial class TALREBEX_232_ZT_V10 : RS232Protocal
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            #region 前置条件：输入参数明确
            #region SendData
            // The packets built below are handed to this TaskManager in the order written, one
            // Transfer_Enqueue call per setting.
            TaskManager sendOption = BootStrapper.Resolve<TaskManager>();
            #endregion
            #endregion

            // The progress text starts at 0 out of 15, which matches the fifteen packets enqueued
            // below; the 15 is a literal, so adding or removing a packet means changing it here as
            // well.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            //设置单体过压
            SendPack setSingleOVP = SetSingleOverChargeParameters(BmsInstance);
            // The Set builders take the whole BmsInstance, because the values they write come from
            // it, while the Read builders in GetParamSetting take only its address.
            sendOption.Transfer_Enqueue(setSingleOVP);

            //设置单体过放
            SendPack setSingleUVP = SetSingleOverDisChargeParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setSingleUVP);

            //设置总压过压
            SendPack setTotalOVP = SetTotalOverChargeParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setTotalOVP);

            //设置总压过放
            SendPack setTotalUVP = SetTotalOverDisChargeParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setTotalUVP);

            //充电过流
            SendPack setChargeOCP = SetChargeOverCurrentParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setChargeOCP);

            //放电过流1
            SendPack setDisChargeOCP1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            sendOption.Transfer_Enqueue(setDisChargeOCP1);

            //放电过流2
            SendPack setDisChargeOCP2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            sendOption.Transfer_Enqueue(setDisChargeOCP2);

            //满充参数与电池报警
            SendPack setFullParametersAndAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            sendOption.Transfer_Enqueue(setFullParametersAndAlarm);

            //电池高温参数
            SendPack setBatTempAlarm = SetBatteryHighTemperatureParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setBatTempAlarm);

            //电池低温参数
            SendPack setBatTempLowAlarm = SetBatteryLowTemperatureParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setBatTempLowAlarm);

            //短路保护延时
            SendPack setShortCircuitDelay = SetShortCircuitDelayParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setShortCircuitDelay);

            // 均衡参数
            SendPack setEqParameters = SetEqualizationParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setEqParameters);

            //休眠电压参数
            SendPack setSleep = SetSingleHibernateParameter(BmsInstance);
            sendOption.Transfer_Enqueue(setSleep);

            //设置MOS高温设置
            SendPack setMOSFETHighTemperature = SetMOSFETHighTemperatureParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setMOSFETHighTemperature);

            //设置环境高温设置
            SendPack setAmbientTemperature = SetAmbientTemperatureParameters(BmsInstance);
            sendOption.Transfer_Enqueue(setAmbientTemperature);
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        public override void GetParamSetting()
        {
            #region 前置条件：输入参数明确
            #region SendData
            // The same TaskManager lookup as in SetParamSetting; the fifteen read requests below
            // are queued in the order written.
            TaskManager sendOption = BootStrapper.Resolve<TaskManager>();
            #endregion
            #endregion

            // Starts the "Reading" progress at 0 out of 15, matching the fifteen read packets
            // queued below.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            //获取单体过压
            SendPack getSingleOVP = ReadSingleOverChargeParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getSingleOVP);

            //获取单体过放
            SendPack getSingleUVP = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getSingleUVP);

            //获取总压过放
            SendPack getTotalOVP = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            // Reads the total over-discharge settings before the total over-charge ones, the
            // reverse of the order SetParamSetting writes them in.
            sendOption.Transfer_Enqueue(getTotalOVP);

            //获取总压过压
            SendPack getTotalUVP = ReadTotalOverChargeParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getTotalUVP);

            //获取充电过流
            SendPack getChargeOCP = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getChargeOCP);

            //获取放电过流1
            SendPack getDisChargeOCP1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getDisChargeOCP1);

            //获取放电过流2
            SendPack getDisChargeOCP2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getDisChargeOCP2);

            //获取满充参数与电池报警
            SendPack getFullParametersAndAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getFullParametersAndAlarm);

            //获取电池高温参数
            SendPack getBatTempAlarm = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getBatTempAlarm);

            //获取电池低温参数
            SendPack getBatTempLowAlarm = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getBatTempLowAlarm);

            //短路保护延时
            SendPack getShortCircuitDelay = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getShortCircuitDelay);

            //获取均衡参数
            SendPack getEqParameters = GetEqualizationParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getEqParameters);

            //获取休眠电压参数
            SendPack getSleep = ReadSingleHibernateParameter(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getSleep);

            //获取MOS高温设置
            SendPack getMOSFETHighTemperature = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getMOSFETHighTemperature);

            //获取环境高温设置
            SendPack getAmbientTemperature = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            sendOption.Transfer_Enqueue(getAmbientTemperature);
        }

        /// <summary>
        /// 获取协议序号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPackResult = new SendPack();
            // Command byte 0x60 with an empty payload, so the frame carries only the address and
            // the command.
            byte cmd = 0x60;

            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPackResult.Command = command;
            sendPackResult.Cmd = cmd;

            return sendPackResult;
        }

        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack sendPackResult = new SendPack();
            // Command byte 0x61. Only the CAN and _485 branches below fill in a payload for it.
            byte cmd = 0x61;

            // A payload is built only for CAN or _485 with num above zero. Any other protocol
            // type, or num of zero or less, falls through to the last return, which gives back a
            // SendPack with no Command or Cmd set.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> protocollist = new List<ProtocolItem>();
                // Skip/Take yields fewer than num items when start + num runs past the end of the
                // list, and num is then cut to that count.
                protocollist = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // Skip/Take returns fewer than num items near the end of the list, so num is reset
                // to the real count. Example: a list of 6, start 4 and num 3 leaves items 4 and 5,
                // so num becomes 2. If start is past the end, num becomes 0 and only the 3 header
                // bytes are sent.
                num = protocollist.Count;
                // Payload layout is a language flag, the protocol type, the count, then one serial
                // byte per item; in the example above that makes 5 bytes.
                byte[] data = new byte[num + 3];

                // 0 for ZH_CN and 1 for every other language.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = (byte)ProtocolTypeEnum.CAN;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    // Each ProtocolSerial is cast to one byte, so only its low 8 bits are sent.
                    data[i + 3] = (byte)protocollist[i].ProtocolSerial;
                }

                byte[] command = GenCommand(data, adr, cmd);
                sendPackResult.Command = command;
                sendPackResult.Cmd = cmd;
                // PackCommand keeps the unframed payload next to the framed Command.
                sendPackResult.PackCommand = data;

                return sendPackResult;
            }

            // Mirrors the CAN branch but takes its slice from RS485ProtocolList and writes _485 as
            // the type byte.
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> protocollist = new List<ProtocolItem>();
                // As in the CAN branch, num is cut to the items taken from RS485ProtocolList.
                protocollist = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocollist.Count;
                byte[] data = new byte[num + 3];

                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                data[1] = (byte)ProtocolTypeEnum._485;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = (byte)protocollist[i].ProtocolSerial;
                }

                byte[] command = GenCommand(data, adr, cmd);
                sendPackResult.Command = command;
                sendPackResult.Cmd = cmd;
                sendPackResult.PackCommand = data;

                return sendPackResult;
            }

            // Reached when neither branch applies: the packet is returned empty.
            return sendPackResult;
        }

        /// <summary>
        /// 获取软件版本
        /// </summary>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPackResult = new SendPack();
            // Command byte 0xc6 with an empty payload.
            byte cmd = 0xc6;

            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPackResult.Command = command;
            sendPackResult.Cmd = cmd;
            // Of the packets built in this file, only this one is marked with IsPolling.
            sendPackResult.IsPolling = true;

            return sendPackResult;
        }
    }
}
