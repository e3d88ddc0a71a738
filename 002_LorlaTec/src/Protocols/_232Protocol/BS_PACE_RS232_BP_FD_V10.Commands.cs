/*
 * Builds the command packets for this RS232 battery protocol, each framed by GenCommand from a
 * payload, a device address and a one-byte command code. SetParamSetting and GetParamSetting queue
 * fixed batches of fifteen write or read packets on the TaskManager resolved from BootStrapper.
 * C_0xFFH builds command 0xFF, whose payload depends on a one-byte marker and, for the threshold
 * case, on a value kept in the system configuration. That value and the two communication-lock
 * status strings are not cached here; they are read from and written to GlobalMaster configuration
 * entries on every access.
 */
using System;
using System.Linq;
using LorlaTec.Interface;
using LorlaTec.Model;

using LorlaTec.Abstract;
using System.Net.Sockets;
using LorlaTec.Common;
using log4net;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// RS232_BP_V10通讯协议
    /// </summary>
    public partial class BS_PACE_RS232_BP_FD_V10 : RS232Protocal
    {
        public override int ModbusPolling()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Queues fifteen write packets, one per parameter group, each built from the whole
        /// BmsInstance so the current values are encoded. The MOSFET high temperature packet is
        /// enqueued before the ambient temperature packet, so the queue order differs from the
        /// numbering of the pack variables.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The status starts at zero of fifteen, and fifteen is the number of packets enqueued
            // below; adding or removing a packet changes that count.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack pack = SetSingleOverChargeParameters(BmsInstance);
            // Each packet is built and enqueued right away, so the queue receives the packets in
            // the order of these calls.
            taskManager.Transfer_Enqueue(pack);//0
            SendPack pack1 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack1);//1
            SendPack pack2 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack2);//2
            SendPack pack3 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack3);//3
            SendPack pack4 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack4);//4
            SendPack pack5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack5);//5
            SendPack pack6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack6);//6
            SendPack pack7 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack7);//7
            SendPack pack8 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack8);//8
            SendPack pack9 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack9);//9
            SendPack pack10 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack10);//10
            SendPack pack11 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack11);//11
            SendPack pack12 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack12);//12
            SendPack pack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack14);//14
            SendPack pack13 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack13);//13
        }

        /// <summary>
        /// Mirrors SetParamSetting with fifteen read packets, but each builder takes only the
        /// device address because a read carries no parameter values. The total over-discharge read
        /// is queued before the total over-charge read, and MOSFET high temperature before ambient
        /// temperature.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // As in SetParamSetting, the denominator fifteen equals the number of read packets
            // queued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack pack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack);//0
            SendPack pack1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack1);//1
            SendPack pack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack3);//2
            SendPack pack2 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);//3
            SendPack pack4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);//4
            SendPack pack5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack5);//5
            SendPack pack6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack6);//6
            SendPack pack7 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);//7
            SendPack pack8 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack8);//8
            SendPack pack9 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);//9
            SendPack pack10 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack10);//10
            SendPack pack11 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);//11
            SendPack pack12 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack12);//12
            SendPack pack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack14);//14
            SendPack pack13 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack13);//13
        }

        #region 接口
        /// <summary>
        /// 获取序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // A serial query is command 0x00 with an empty payload, so the frame holds only what
            // GenCommand adds around the address and command code.
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] commond = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = commond;
            // The command code is stored on the pack beside the framed bytes.
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Language, protocol type, start and end are not used, so the result is the same
        /// empty-payload command 0x00 frame that GetProtocolSerials returns for the same address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack pack = new SendPack();
            byte cmd = (byte)0x00;
            byte[] commond = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = commond;
            pack.Cmd = cmd;
            return pack;
        }

        #region 特定参数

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

        public override SendPack SetLowBatteryCutOffParameters(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetLowBatteryCutOffParameters(byte adr)
        {
            throw new NotImplementedException();
        }


        public override SendPack SetHighBatteryCutOffParameters(BMS bms)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetHighBatteryCutOffParameters(byte adr)
        {
            throw new NotImplementedException();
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


        /// <summary>
        /// Each get and set goes straight to the SetValue of the "CommlockThreshold" system config
        /// entry, so a change made elsewhere is seen on the next read. C_0xFFH encodes this value
        /// for the 0xEE marker.
        /// </summary>
        private double CommunicationAntiTheftThreshold
        {
            get
            {
                return GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue;
            }
            set
            {
                GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue = value;
            }
        }

        /// <summary>
        /// 通信防盗状态--启动/禁用
        /// </summary>
        private string CommunicationAntiTheftEnableState
        {
            // The enable state is kept as text in SetStrValue of the "CommlockEnabledStatus" entry
            // rather than as a flag.
            get
            {
                return GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue;
            }
            set
            {
                GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue = value;
            }
        }

        /// <summary>
        /// 通信防盗状态--受保护
        /// </summary>
        private string CommunicationAntiTheftProtectedState
        {
            // The protected state is likewise a string held in the "CommlockProtectStatus" entry.
            get
            {
                return GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue;
            }
            set
            {
                GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue = value;
            }
        }


        /// <summary>
        /// Takes the marker as a dynamic value and returns the SendPack typed as dynamic. The
        /// address comes from BmsInstance.Adr rather than from a parameter, so BmsInstance must be
        /// set before this is called.
        /// </summary>
        public override dynamic C_0xFFH(dynamic data)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xFF;
            // This initial one-byte array is replaced in every branch of the switch below.
            byte[] dt = new byte[1];
            byte[] commond;
            // The cast to byte is resolved at run time because data is dynamic, and all three
            // branches put this byte first in the payload.
            switch ((byte)data)//标识
            {
                case 0xEC://使能
                case 0xED://失能
                    // Enable (0xEC) and disable (0xED) both send the marker followed by the
                    // RandomChar bytes, so the payload is one byte longer than RandomChar.
                    dt = new byte[] { (byte)data }.Concat(RandomChar).ToArray();//标识:1
                    break;
                case 0xEE://阈值:4
                    // For 0xEE the configured threshold is converted by Int2ByteArray and placed
                    // after the marker; with the four bytes noted here, the payload is 0xEE plus
                    // four bytes, five in all.
                    dt = new byte[] { (byte)data }.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray();//标识:1
                    break;
                default:
                    // Any other marker is sent alone as a one-byte payload.
                    dt = new byte[] { (byte)data };
                    break;
            }
            // The payload chosen above is framed with command 0xFF and the device address.
            commond = GenCommand(dt, BmsInstance.Adr, cmd);
            pack.Command = commond;
            pack.Cmd = cmd;
            return pack;
        }
        #endregion 特定参数

        #endregion
    }

}
