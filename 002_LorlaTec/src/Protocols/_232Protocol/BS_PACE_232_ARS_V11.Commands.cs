/*
 * Builds the serial command packets for this BS protocol's parameter exchange. One routine queues
 * fifteen write packets built from the current BMS instance. Another queues fifteen read packets
 * addressed by the instance's Adr. The remaining methods each return a single packet for a serial,
 * name or software-version request. Queued packets go to the TaskManager resolved from
 * BootStrapper, and ReadStatu shows a zero-of-fifteen progress string before queueing starts. Each
 * packet is framed by GenCommand from a payload, the device address and a command byte, and both
 * Command and Cmd are set on the result.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Protocols;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// ARS-V1.1 BS协议
    /// </summary>
    public partial class BS_PACE_232_ARS_V11 : RS232Protocal
    {
        /// <summary>
        /// Writes every configurable parameter group. Each Set helper receives the whole
        /// BmsInstance, so the values sent are whatever the instance holds at call time. Nothing in
        /// this method checks those values or waits for a reply before queueing the next packet.
        /// </summary>
        public override void SetParamSetting()
        {
            // The manager is resolved on each call, and all fifteen packets go to that one
            // instance in the order written here.
            TaskManager manager = BootStrapper.Resolve<TaskManager>();
            // Status starts as the localized "Writing" text plus "(0/15)". The 15 matches the
            // number of packets queued below, so this count moves with any group added or removed.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            //设置单体过充电电压保护、恢复
            SendPack pack1 = SetSingleOverChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(pack1);
            //设置单体过放电电压保护、恢复
            SendPack pack2 = SetSingleOverDisChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(pack2);
            //设置总压过充电电压保护、恢复
            SendPack pack3 = SetTotalOverChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(pack3);
            //设置总压过放电电压保护、恢复
            SendPack pack4 = SetTotalOverDisChargeParameters(BmsInstance);
            manager.Transfer_Enqueue(pack4);
            //设置充电过流保护、恢复
            SendPack pack5 = SetChargeOverCurrentParameters(BmsInstance);
            manager.Transfer_Enqueue(pack5);
            //设置第一级放电过流保护、恢复
            SendPack pack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            manager.Transfer_Enqueue(pack6);
            //设置第二级放电过流保护、恢复
            SendPack pack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            manager.Transfer_Enqueue(pack7);
            //设置满电电压值、压差值
            SendPack pack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            manager.Transfer_Enqueue(pack8);
            //设置电池告警温度-放电温度
            SendPack pack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(pack9);
            //设置电池告警温度-充电温度
            SendPack pack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(pack10);
            //设置短路保护参数
            SendPack pack11 = SetShortCircuitDelayParameters(BmsInstance);
            manager.Transfer_Enqueue(pack11);
            //设置均衡参数
            SendPack pack12 = SetEqualizationParameters(BmsInstance);
            manager.Transfer_Enqueue(pack12);
            //设置单体休眠指令
            SendPack pack13 = SetSingleHibernateParameter(BmsInstance);
            manager.Transfer_Enqueue(pack13);
            //设置MOS高温温度
            SendPack pack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(pack14);
            //设置环境温度点数
            SendPack pack15 = SetAmbientTemperatureParameters(BmsInstance);
            manager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// Reads the same fifteen groups, but each read helper gets only the device address, not
        /// the instance. The queue order differs from SetParamSetting at the third and fourth
        /// packets: total over-discharge is queued before total over-charge.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager manager = BootStrapper.Resolve<TaskManager>();
            // Same progress scheme as the write path, with the localized "Reading" text and the
            // same fixed count of 15.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            //读取单体过充电电压保护、恢复
            SendPack pack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack1);
            //读取单体过放电电压保护、恢复
            SendPack pack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack2);
            //读取总压过放电电压保护、恢复
            SendPack pack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack3);
            //读取总压过充电电压保护、恢复
            SendPack pack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack4);
            //读取充电过流保护、恢复
            SendPack pack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack5);
            //读取第一级放电过流保护、恢复
            SendPack pack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack6);
            //读取第二级放电过流保护、恢复
            SendPack pack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack7);
            //读取满电电压值、压差值
            SendPack pack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack8);
            //读取电池放电告警温度
            SendPack pack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack9);
            //读取电池充电告警温度
            SendPack pack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack10);
            //读取短路保护参数
            SendPack pack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack11);
            //读取均衡参数
            SendPack pack12 = GetEqualizationParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack12);
            //读取单体休眠指令
            SendPack pack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack13);
            //读取MOS高温温度
            SendPack pack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack14);
            //读取环境温度点数
            SendPack pack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            manager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// 获取设备序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            // Command byte 0x00 with an empty payload, so the request carries no data beyond what
            // GenCommand builds from adr and cmd.
            byte[] cmds = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = cmds;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Returns the same 0x00 request as GetProtocolSerials. The language, protocolType, start
        /// and end arguments are not used, so every call gives an identical packet for a given adr.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] cmds = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = cmds;
            pack.Cmd = cmd;
            return pack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xc6;
            byte[] cmds = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = cmds;
            pack.Cmd = cmd;
            // Of the three single-request methods, only this one marks its packet as polling. The
            // serial and name packets leave IsPolling at its default.
            pack.IsPolling = true;
            return pack;
        }
    }
}
