/*
 * Builds the RS485 request packets for one BMS and hands them to the shared TaskManager transfer
 * queue. Parameter writes and parameter reads each enqueue fifteen packets in a fixed order. Write
 * builders take the whole BmsInstance, while read builders take only its address. Before queuing,
 * each batch resets BmsInstance.ReadStatu to a localized progress text ending in "(0/15)". The
 * serial-number and parameter-name requests each return one packet made from command byte 0x00
 * with an empty payload, and they are not queued here.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// 485协议实现类，此处实现RS485通讯协议
    /// </summary>
    public partial class DM_PACE_RS485_YZ_V1 : RS485Protocal
    {
        /// <summary>
        /// 发送协议-参数设置
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from the BootStrapper container on every call, so all
            // packets below go onto that resolved instance's queue.
            var _taskManager = BootStrapper.Resolve<TaskManager>();
            // The "15" in the status text equals the number of packets enqueued below. If a
            // setting group is added or removed, this total must be changed to match.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each Set builder takes BmsInstance and runs at the moment it is called, so a packet
            // carries the values held when SetParamSetting runs, not values changed after it.
            SendPack sopack = SetSingleOverChargeParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(sopack);//需要再次插入队尾时调用该方法
            SendPack sotpack = SetSingleOverDisChargeParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(sotpack);
            SendPack totpack = SetTotalOverChargeParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(totpack);
            SendPack tcpack = SetTotalOverDisChargeParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(tcpack);
            SendPack chaopack = SetChargeOverCurrentParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(chaopack);
            SendPack cao1pack = SetDisChargeOverCurrent1Parameters(BmsInstance);
            _taskManager.Transfer_Enqueue(cao1pack);
            SendPack cao2pack = SetDisChargeOverCurrent2Parameters(BmsInstance);
            _taskManager.Transfer_Enqueue(cao2pack);
            SendPack fcapack = SetFullParametersAndBatteryAlarm(BmsInstance);
            _taskManager.Transfer_Enqueue(fcapack);
            SendPack hipack = SetBatteryHighTemperatureParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(hipack);
            SendPack lowpack = SetBatteryLowTemperatureParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(lowpack);
            SendPack scpack = SetShortCircuitDelayParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(scpack);
            SendPack equpack = SetEqualizationParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(equpack);
            SendPack shpack = SetSingleHibernateParameter(BmsInstance);
            _taskManager.Transfer_Enqueue(shpack);
            SendPack hmpack = SetMOSFETHighTemperatureParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(hmpack);
            SendPack atpack = SetAmbientTemperatureParameters(BmsInstance);
            _taskManager.Transfer_Enqueue(atpack);
        }

        /// <summary>
        /// 发送协议-参数获取
        /// </summary>
        public override void GetParamSetting()
        {
            var _taskManager = BootStrapper.Resolve<TaskManager>();
            // As in SetParamSetting, the "(0/15)" total must match the fifteen read packets queued
            // below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            // Read requests need only the device address BmsInstance.Adr, with no setting values.
            SendPack rsocpack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rsocpack);
            SendPack rsopack = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rsopack);
            // In this read sequence, total over-discharge is queued before total over-charge. In
            // the write sequence above, that order is reversed.
            SendPack rtepack = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rtepack);
            SendPack rtcpack = ReadTotalOverChargeParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rtcpack);
            SendPack rchaopack = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rchaopack);
            SendPack rcao1pack = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rcao1pack);
            SendPack rcao2pack = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rcao2pack);
            SendPack rfcapack = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rfcapack);
            SendPack rhipack = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rhipack);
            SendPack rlowpack = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rlowpack);
            SendPack rscpack = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rscpack);
            // The equalization read uses a Get-named builder, unlike the Read-named builders
            // around it.
            SendPack requpack = GetEqualizationParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(requpack);
            SendPack rshpack = ReadSingleHibernateParameter(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rshpack);
            SendPack rhmpack = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(rhmpack);
            SendPack ratpack = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            _taskManager.Transfer_Enqueue(ratpack);
        }

        /// <summary>
        /// 获取BMS主板/板通讯序列号
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            // Command byte 0x00 with an empty payload. GenCommand builds the request bytes from
            // the payload, adr and cmd.
            byte cmd = 0x00;
            byte[] SendPack = GenCommand(new byte[0], adr, cmd);
            pack.Command = SendPack;
            // The command byte is also stored on its own in pack.Cmd, separately from the
            // generated byte array.
            pack.Cmd = cmd;
            return pack;
        }
        /// <summary>
        /// 发送协议-获取参数名称
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack pack = new SendPack();
            // language, protocolType, start and end are not used here, so the packet is the same
            // as the one GetProtocolSerials builds for the same adr: command 0x00 with an empty
            // payload.
            byte cmd = 0x00;
            byte[] SendPack = GenCommand(new byte[0], adr, cmd);
            pack.Command = SendPack;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// 获取程序版本信息
        /// </summary>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
    }
}
