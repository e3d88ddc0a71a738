/*
 * Queues parameter writes and reads for a battery management unit over RS-485, and builds the
 * request frames for the serial and protocol-name queries. SetParamSetting and GetParamSetting
 * each resolve the shared TaskManager and reset the unit's ReadStatu text to a "0 of 15" progress
 * string. Each then builds fifteen SendPack objects in a fixed sequence and hands each one to
 * Transfer_Enqueue. Writes take their values from BmsInstance, while reads need only its address.
 * The single-frame builders wrap an empty data payload with GenCommand under command byte 0x00 and
 * record that byte in the returned pack.
 */
#region

using System;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

#endregion

namespace LorlaTec.Protocols._485Protocol
{
    public partial class PACE_RS485_V10 : RS485Protocal
    {
        #region 设置参数  +void SetParamSetting()

        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // The queue is resolved from BootStrapper on each call rather than held in a field, so
            // packs go to whichever TaskManager instance the container returns.
            var tsm = BootStrapper.Resolve<TaskManager>();
            // The localized "Writing" label gets a "(0/15)" suffix. The 15 matches the fifteen
            // packs enqueued below, so adding or removing a parameter group means changing this
            // count too.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            var pack = SetSingleOverChargeParameters(BmsInstance);
            // Each pack is enqueued right after it is built, so the queue receives them in the
            // order written here, from single-cell over-charge through to ambient temperature.
            tsm.Transfer_Enqueue(pack);
            var pack2 = SetSingleOverDisChargeParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack2);
            var pack3 = SetTotalOverChargeParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack3);
            var pack4 = SetTotalOverDisChargeParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack4);
            var pack5 = SetChargeOverCurrentParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack5);
            var pack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            tsm.Transfer_Enqueue(pack6);
            var pack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            tsm.Transfer_Enqueue(pack7);
            var pack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            tsm.Transfer_Enqueue(pack8);
            var pack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack9);
            var pack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack10);
            var pack11 = SetShortCircuitDelayParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack11);
            var pack12 = SetEqualizationParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack12);
            var pack13 = SetSingleHibernateParameter(BmsInstance);
            tsm.Transfer_Enqueue(pack13);
            var pack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack14);
            var pack15 = SetAmbientTemperatureParameters(BmsInstance);
            tsm.Transfer_Enqueue(pack15);
        }


        #endregion


        #region 读取参数

        /// <summary>
        /// Mirrors SetParamSetting with read requests: each builder takes only BmsInstance.Adr, and
        /// the fifteen packs go onto the same TaskManager queue.
        /// </summary>
        public override void GetParamSetting()
        {
            var tsm = BootStrapper.Resolve<TaskManager>();
            // As with writing, the "(0/15)" count is tied to the fifteen read packs that follow.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var pack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack);
            var pack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack2);
            // Total over-discharge is requested before total over-charge here, the reverse of the
            // write sequence, so these two groups reach the queue in a different order when
            // reading than when writing.
            var pack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack3);
            var pack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack4);
            var pack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack5);
            var pack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack6);
            var pack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack7);
            var pack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack8);
            var pack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack9);
            var pack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack10);
            var pack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack11);
            // The equalization group comes from a Get-named builder, unlike the Read-named ones
            // around it, but it is enqueued in the same way.
            var pack12 = GetEqualizationParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack12);
            var pack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack13);
            var pack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack14);
            var pack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            tsm.Transfer_Enqueue(pack15);
        }

        #endregion

        #region 获取BMS序列码

        /// <summary>
        /// 获取BMS序列码
        /// </summary>
        /// <param name="adr">The adr.</param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Builds a request with command byte 0x00 and no data items. GenCommand receives only
            // the address and the command, so the resulting frame varies only with adr.
            var pack = new SendPack();
            var cmd = (byte) 0X00;
            //校验和 起始码+地址+特征位+厂商代码+长度+数据项
            var package = GenCommand(new byte[] { }, adr, cmd);
            // Command holds the framed bytes from GenCommand, and Cmd keeps the raw command byte
            // alongside them.
            pack.Command = package;
            pack.Cmd = cmd;
            return pack;
        }

        #endregion

        #region 获取协议名称

        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="protocolType">Type of the protocol.</param>
        /// <param name="adr">The adr.</param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language,
            ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            var pack = new SendPack();
            // Produces the same frame as GetProtocolSerials, with command 0x00, empty data and
            // adr, whatever values language, protocolType, start or end carry.
            var cmd = (byte) 0X00;
            //校验和 起始码+地址+特征位+厂商代码+长度+数据项
            var package = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = package;
            pack.Cmd = cmd;
            return pack;
        }

        #endregion

        #region 获取软件版本号

        /// <summary>
        /// 获取软件版本信息
        /// </summary>
        /// <param name="adr">Adress</param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Callers get null rather than a SendPack for this request.
            return null;
        }

        #endregion
    }
}
