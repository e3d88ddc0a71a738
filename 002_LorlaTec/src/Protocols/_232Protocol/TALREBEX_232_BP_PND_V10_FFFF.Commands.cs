/*
 * Builds command frames for a battery management unit on an RS-232 link and hands batches of them
 * to the shared TaskManager queue. The parameter write and read routines each enqueue fifteen
 * packs in a fixed order, after setting BmsInstance.ReadStatu to a progress string that starts at
 * "(0/15)". Each single-command builder passes a payload, the device address and a command byte to
 * GenCommand, then stores the framed bytes and that command byte in a SendPack. The protocol-name
 * request pages through one of two protocol lists held on BmsInstance.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_PND_V10_FFFF : RS232Protocal
    {
        public override int ModbusPolling()
        {
            throw new NotImplementedException();
        }

        public override void SetParamSetting()
        {
            // The TaskManager is looked up from the container on each call. Packs go onto its
            // queue in the order written here, and ReadStatu is set before any of them is queued.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The 15 in this status text matches the number of packs enqueued below, so adding or
            // removing a write step leaves the shown count out of step.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // The write builders get the whole BMS object and take their values from it, while the
            // read builders in GetParamSetting get only its address.
            var sendpack1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack1);

            var sendpack2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack2);

            var sendpack3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack3);

            var sendpack4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack4);

            var sendpack5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack5);

            var sendpack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack6);

            var sendpack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack7);

            var sendpack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack8);

            var sendpack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack9);

            var sendpack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack10);

            var sendpack11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack11);

            var sendpack12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack12);

            var sendpack13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack13);

            var sendpack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack14);

            var sendpack15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(sendpack15);
        }

        public override void GetParamSetting()
        {
            // This follows the same pattern as SetParamSetting, with read requests instead of
            // writes, and starts ReadStatu at "(0/15)" with the "Reading" resource text.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var sendpack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack1);

            var sendpack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack2);
            // Here total over-discharge is queued before total over-charge, which is the reverse
            // of the order used in SetParamSetting.
            var sendpack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack3);

            var sendpack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack4);

            var sendpack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack5);

            var sendpack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack6);

            var sendpack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack7);

            var sendpack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack8);

            var sendpack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack9);

            var sendpack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack10);

            var sendpack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack11);


            // Unlike the other steps, the equalization request comes from a method named Get
            // rather than Read, though it is called the same way, with the address only.
            var sendpack12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack12);

            var sendpack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack13);


            var sendpack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack14);


            var sendpack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(sendpack15);
        }

        
        /// <summary>
        /// Requests the protocol serials with command byte 0x60 and an empty payload, so the frame
        /// carries only the address and the command.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x60;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Requests protocol names for one page of a protocol list. The Classical type pages
        /// through CANProtocolList and the _485 type pages through RS485ProtocolList. For any other
        /// type, or when num is zero or negative, the method returns a SendPack with none of its
        /// fields set here.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.Classical && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // Take(num) can return fewer than num items when start is near the end of the
                // list, and num is then cut to that count.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                // For example, with a 10-item list, start 8 and num 5, Skip leaves 2 items, so num
                // becomes 2 and the payload is 5 bytes long: the language flag, 0, 2, and the
                // serials of items 8 and 9.
                num = list.Count;
                // The payload holds three header bytes, then one serial byte for each item on the
                // page.
                var data = new byte[num + 3];
                // The language flag is 0 for ZH_CN and 1 for every other language.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // This second byte selects the list: 0 here for the classical list, and 1 in the
                // _485 branch below.
                data[1] = 0;
                // The cast keeps only the low 8 bits of the count, so a page of 256 items would
                // write 0 here while the array still holds all 256 serials.
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = list[i].ProtocolSerial;
                }
                var command = GenCommand(data, adr, cmd);
                pack.Command = command;
                pack.Cmd = cmd;
                // PackCommand keeps the raw payload without framing, in addition to the framed
                // Command.
                pack.PackCommand = data;
                return pack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // The same applies to RS485ProtocolList.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                var data = new byte[num + 3];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // This branch differs from the classical one only in the source list and in this
                // selector byte.
                data[1] = 1;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = list[i].ProtocolSerial;
                }
                var command = GenCommand(data, adr, cmd);
                pack.Command = command;
                pack.Cmd = cmd;
                pack.PackCommand = data;
                return pack;
            }
            // This point is reached only when neither branch matched.
            return pack;
        }

        public override SendPack GetSpecialPara(byte adr)
        {
            throw new NotImplementedException();
        }


        public override SendPack GetSoldershtsStatus(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetSoldershtsStatus(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetCalibrationParameters(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetCalibrationParameters(BMS bms)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the low-battery cut-off with command 0x93. The read request for the same value
        /// uses 0x92, and the high-battery pair uses 0x94 and 0x95.
        /// </summary>
        public override SendPack SetLowBatteryCutOffParameters(BMS Instance)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x93;
            var Senddata = new byte[1];
            // The single payload byte comes from entry 0 of configuration group 8. The cast keeps
            // only what fits in a byte, so a SetValue of 20 sends 0x14.
            Senddata[0] = (byte)Instance.SystemCfgs[8].Configs[0].SetValue;
            byte[] command = GenCommand(Senddata, Instance.Adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// This is a read request with an empty payload. It is the counterpart of the 0x93 write
        /// above.
        /// </summary>
        public override SendPack GetLowBatteryCutOffParameters(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x92;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        public override SendPack SetHighBatteryCutOffParameters(BMS Instance)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x95;
            var Senddata = new byte[1];
            // This builder is the same as the low cut-off write, except that it takes entry 1 of
            // configuration group 8 and uses command 0x95.
            Senddata[0] = (byte)Instance.SystemCfgs[8].Configs[1].SetValue;
            byte[] command = GenCommand(Senddata, Instance.Adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// This is a read request with an empty payload for the high cut-off. It is the counterpart
        /// of the 0x95 write.
        /// </summary>
        public override SendPack GetHighBatteryCutOffParameters(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0x94;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        public override SendPack SetIPParameter(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetIPParameter(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetSendIntervalOfBoard(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetSendIntervalOfBoard(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack SetMileage(BMS bms)
        {
            throw new NotImplementedException();
        }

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

        public override void AnalyseData(CAN_OBJ rPack)
        {
            throw new NotImplementedException();
        }
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        #region CAN protocol
        public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }
        public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }
        #endregion


        #region 获取控制器参数
        public override SendPack GetMCUInfo(byte adr)
        {
            throw new NotImplementedException();

        }
        #endregion
    }
}
