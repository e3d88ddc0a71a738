/*
 * Builds the RS-232 request frames for this BMS protocol and, for full parameter reads and writes,
 * queues them on the shared TaskManager. Every builder wraps a payload with GenCommand together
 * with the device address and a one-byte command code, then stores the framed bytes in
 * SendPack.Command and the code in SendPack.Cmd. SetParamSetting and GetParamSetting each queue
 * fifteen packets in a fixed sequence and reset BmsInstance.ReadStatu to a progress text counting
 * from zero. The other methods each return a single packet for the caller to send; this covers
 * protocol serials and names, the status pair 0x64/0x65 and calibration parameters 0x62/0x63.
 */
using System.Collections.Generic;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Abstract;
using LorlaTec.Service;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS_PC_232_BP_YY_V11_FFFF : RS232Protocal
    {
        /// <summary>
        /// 参数配置
        /// </summary>
        /// <returns></returns>
        public override void SetParamSetting()
        {
            // Packets are handed to this TaskManager through Transfer_Enqueue rather than
            // returned, so the method has no result of its own.
            TaskManager instance = BootStrapper.Resolve<TaskManager>();
            // The "/15" total matches the fifteen packets queued below. If a packet is added or
            // removed, this count has to change with it.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // The write builders take the whole BMS object because they read the values to send
            // from it. The read builders further down need only the address.
            SendPack sendPack1 = this.SetSingleOverChargeParameters(BmsInstance);
            // Packets enter the queue in the order they are built here.
            instance.Transfer_Enqueue(sendPack1);
            SendPack sendPack2 = this.SetSingleOverDisChargeParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack2);
            SendPack sendPack3 = this.SetTotalOverChargeParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack3);
            SendPack sendPack4 = this.SetTotalOverDisChargeParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack4);

            // The three current-protection writes follow the four voltage-protection writes.
            SendPack sendPack5 = this.SetChargeOverCurrentParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack5);
            SendPack sendPack6 = this.SetDisChargeOverCurrent1Parameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack6);
            SendPack sendPack7 = this.SetDisChargeOverCurrent2Parameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack7);

            SendPack sendPack8 = this.SetFullParametersAndBatteryAlarm(BmsInstance);
            instance.Transfer_Enqueue(sendPack8);
            SendPack sendPack9 = this.SetBatteryHighTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack9);
            SendPack sendPack10 = this.SetBatteryLowTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack10);
            SendPack sendPack11 = this.SetShortCircuitDelayParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack11);

            SendPack sendPack12 = this.SetEqualizationParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack12);
            SendPack sendPack13 = this.SetSingleHibernateParameter(BmsInstance);
            instance.Transfer_Enqueue(sendPack13);
            SendPack sendPack14 = this.SetMOSFETHighTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack14);
            SendPack sendPack15 = this.SetAmbientTemperatureParameters(BmsInstance);
            instance.Transfer_Enqueue(sendPack15);
        }
        /// <summary>
        /// 设置参数查询
        /// </summary>
        /// <returns></returns>
        public override void GetParamSetting()
        {
            TaskManager instance = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            // Reads use the same grouping as SetParamSetting. Here, though, total over-discharge
            // is queued before total over-charge.
            SendPack sendPack1 = this.ReadSingleOverChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack1);
            SendPack sendPack2 = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack2);
            SendPack sendPack3 = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack3);
            SendPack sendPack4 = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack4);

            SendPack sendPack5  = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack5);
            SendPack sendPack6  = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack6);
            SendPack sendPack7  = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack7);

            SendPack sendPack8  = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack8);
            SendPack sendPack9  = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack9);
            SendPack sendPack10 = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack10);
            SendPack sendPack11 = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack11);

            // This sits at the same position as SetEqualizationParameters in the write batch.
            SendPack sendPack12 = this.GetEqualizationParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack12);
            SendPack sendPack13 = this.ReadSingleHibernateParameter(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack13);
            SendPack sendPack14 = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack14);
            SendPack sendPack15 = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);
            instance.Transfer_Enqueue(sendPack15);
        }
        /// <summary>
        /// 获取协议编号
        /// </summary>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // The request has an empty payload, so the frame carries only the address and command
            // 0x60. PackCommand is left unset.
            SendPack sendPack = new SendPack();
            byte cmd = 0x60;
            byte[] data = this.GenCommand(new byte[0], adr, cmd);
            sendPack.Command = data;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // The payload is [language flag, bus type, count, serial…]. The language flag is 0 for
            // ZH_CN and 1 for any other language; the bus type is 0 for CAN and 1 for 485.
            SendPack sendPack = new SendPack();
            byte cmd = 0x61;
            // Any other protocol type, or num of zero or less, falls through to the final return.
            // That result is a SendPack with no Command or Cmd set.
            if (protocolType==ProtocolTypeEnum.CAN && num>0) {
                List<ProtocolItem> protocolList = new List<ProtocolItem>();
                // Skip/Take may return fewer than num items near the end of the list, and num is
                // then cut to that count.
                protocolList = this.BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // Example: a list of 5 items with start=4 and num=3. Skip(4).Take(3) yields only
                // one item, so num becomes 1 and the payload is 4 bytes long.
                num = protocolList.Count;
                byte[] array = new byte[num+3];
                array[0] = (byte)((language!=LanguageTypeEnum.ZH_CN)?1:0);
                array[1] = 0;
                // The cast keeps only the low 8 bits of the count, while the array still holds
                // every taken serial.
                array[2] = (byte)num;
                for (int i = 0; i < num; i++) {
                    array[i+3] = protocolList[i].ProtocolSerial;
                }
                byte[] data = this.GenCommand(array, adr, cmd);
                sendPack.Command = data;
                sendPack.Cmd = cmd;
                // Unlike the other builders here, this one also keeps the unframed payload in
                // PackCommand.
                sendPack.PackCommand = array;
                return sendPack;
            } else if (protocolType==ProtocolTypeEnum._485 && num>0) {
                List<ProtocolItem> protocolList = new List<ProtocolItem>();
                // As with CAN, num is cut to the items taken from RS485ProtocolList.
                protocolList = this.BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = protocolList.Count;
                byte[] array = new byte[num+3];
                array[0] = (byte)((language!=LanguageTypeEnum.ZH_CN)?1:0);
                // Bus type 1 marks a request for the 485 list, against 0 in the CAN branch.
                array[1] = 1;
                array[2] = (byte)num;
                for (int i = 0; i < num; i++) {
                    array[i+3] = protocolList[i].ProtocolSerial;
                }
                byte[] data = this.GenCommand(array, adr, cmd);
                sendPack.Command = data;
                sendPack.Cmd = cmd;
                sendPack.PackCommand = array;
                return sendPack;
            }
            return sendPack;
        }
        /// <summary>
        /// 获取悬空状态
        /// </summary>
        /// <returns></returns>
        public override SendPack GetSoldershtsStatus(byte adr)
        {
            SendPack sendPack = new SendPack();
            // This is the read request paired with command 0x65 in SetSoldershtsStatus, and it
            // sends no payload.
            byte cmd = 0x64;
            byte[] data = this.GenCommand(new byte[0], adr, cmd);
            sendPack.Command = data;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        ///  设置悬空状态
        /// </summary>
        /// <returns></returns>
        public override SendPack SetSoldershtsStatus(BMS Instance)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x65;
            byte[] array = new byte[1];
            // The single payload byte is 1 when SystemCfgs[8].Configs[0].BValue is true and 0
            // otherwise. The fixed index means SystemCfgs must have at least nine groups.
            array[0] = (byte)((Instance.SystemCfgs[8].Configs[0].BValue)?1:0);
            byte[] data = this.GenCommand(array, Instance.Adr, cmd);
            sendPack.Command = data;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        /// 获取校准参数
        /// </summary>
        /// <returns></returns>
        public override SendPack GetCalibrationParameters(byte adr)
        {
            SendPack sendPack = new SendPack();
            // This is the read request paired with command 0x63 in SetCalibrationParameters, and
            // it sends no payload.
            byte cmd = 0x62;
            byte[] data = this.GenCommand(new byte[0], adr, cmd);
            sendPack.Command = data;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        /// 设置校准参数
        /// </summary>
        /// <returns></returns>
        public override SendPack SetCalibrationParameters(BMS Instance)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x63;
            // The 7-byte payload comes from SystemCfgs[9]. Configs[0] and Configs[3] each take two
            // bytes, high byte first, and Configs[1], [2] and [4] each take one byte.
            byte[] array = new byte[7];
            // Example: a SetValue of 1234 (0x04D2) gives 1234>>8 = 4 in this byte, and the next
            // byte gets 0xD2 = 210.
            array[0] = (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue>>8);
            array[1] = (byte)(int)Instance.SystemCfgs[9].Configs[0].SetValue;
            // A single-byte field keeps only the low 8 bits of its value, so 300 would be sent as
            // 44.
            array[2] = (byte)Instance.SystemCfgs[9].Configs[1].SetValue;
            array[3] = (byte)Instance.SystemCfgs[9].Configs[2].SetValue;
            array[4] = (byte)((int)Instance.SystemCfgs[9].Configs[3].SetValue>>8);
            array[5] = (byte)(int)Instance.SystemCfgs[9].Configs[3].SetValue;
            array[6] = (byte)Instance.SystemCfgs[9].Configs[4].SetValue;
            byte[] data = this.GenCommand(array, Instance.Adr, cmd);
            sendPack.Command = data;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// No version request is built for this protocol, and callers receive null instead of a
        /// SendPack.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Any caller that uses this result must check for null before reading Command or Cmd.
            return null;
        }
    }
}
