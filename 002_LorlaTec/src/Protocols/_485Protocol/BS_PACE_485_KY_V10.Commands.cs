/*
 * Builds the request frames this RS485 BMS protocol sends for parameter writes, parameter reads,
 * protocol queries and device address get and set. SetParamSetting and GetParamSetting each build
 * fifteen packs through per-parameter helpers and hand them, in a fixed order, to Transfer_Enqueue
 * on the TaskManager resolved from BootStrapper, after resetting the instance's ReadStatu progress
 * text. The single-frame methods each pick a function code and pass it to GenCommand together with
 * a payload and the target address. That payload is empty except in SetAddress. They return a
 * SendPack that holds the frame bytes in Command and the same code in Cmd.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class BS_PACE_485_KY_V10 : RS485Protocal
    {
        /// <summary>
        /// Write helpers take the whole BMS instance because each payload is built from its
        /// settings. Packs go to Transfer_Enqueue in the order listed: cell limits, then total
        /// voltages, currents, full-charge and alarm config, temperatures, short-circuit delay,
        /// balancing, hibernate, MOSFET and ambient temperature.
        /// </summary>
        public override void SetParamSetting()
        {
            var bmsUIManager = BootStrapper.Resolve<Model.TaskManager>();
            // The progress text starts at 0 of 15, which matches the fifteen packs enqueued below.
            // Adding or removing a pack means this count no longer matches.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            //单体过充电压,point1
            SendPack pack_0 = SetSingleOverChargeParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_0);
            //单体过放电压,point2
            SendPack pack_2 = SetSingleOverDisChargeParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_2);
            //总压过充电压,point3
            SendPack pack_3 = SetTotalOverChargeParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_3);
            //总压过放电压,point4
            SendPack pack_4 = SetTotalOverDisChargeParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_4);
            //充电过流电流,point5
            SendPack pack_5 = SetChargeOverCurrentParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_5);
            //一级放电过流电流,point6
            SendPack pack_6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_6);
            //二级放电过流电流,point67
            SendPack pack_10 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_10);
            //充满参数设置及电池报警属性配置,point77+报警配置指令,
            SendPack pack_11 = SetFullParametersAndBatteryAlarm(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_11);
            //电池高温保护
            SendPack pack_14 = SetBatteryHighTemperatureParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_14);
            //电池低温保护
            SendPack pack_15 = SetBatteryLowTemperatureParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_15);
            //短路延时
            SendPack pack_16 = SetShortCircuitDelayParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_16);
            //均衡开启压差均衡持续时间均衡静置时间
            SendPack pack_17 = SetEqualizationParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_17);
            //休眠截止电压
            SendPack pack_18 = SetSingleHibernateParameter(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_18);
            //MOSFET温度
            SendPack pack_19 = SetMOSFETHighTemperatureParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_19);
            //环境温度
            SendPack pack_20 = SetAmbientTemperatureParameters(BmsInstance);
            bmsUIManager.Transfer_Enqueue(pack_20);
        }
        /// <summary>
        /// Read helpers need only the device address. The order mirrors SetParamSetting, except
        /// that total over-discharge (point4) is queued before total over-charge (point3). The pack
        /// variable numbers also differ from the write side, so go by the called method rather than
        /// the variable name.
        /// </summary>
        public override void GetParamSetting()
        {
            var bmsUIManager = BootStrapper.Resolve<Model.TaskManager>();
            // The counter reads 0 of 15, matching the fifteen read packs enqueued below, so it
            // must change along with the list.
            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            //读取单体过充电压,point1
            SendPack pack_0 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_0);
            //读取单体过放电压,point2
            SendPack pack_2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_2);
            //读取总压过放电压,point4
            SendPack pack_3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_3);
            //读取总压过充电压,point3
            SendPack pack_4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_4);
            //读取充电过流电流,point5
            SendPack pack_5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_5);
            //读取一级放电过流电流,point6
            SendPack pack_11 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_11);
            //读取二级放电过流电流,point67
            SendPack pack_10 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_10);
            //读取充满参数设置及电池报警属性配置,point77+报警配置指令,
            SendPack pack_8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_8);
            //电池高温保护
            SendPack pack_15 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_15);
            //电池低温保护
            SendPack pack_14 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_14);
            //短路延时
            SendPack pack_16 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_16);
            //均衡开启压差均衡持续时间均衡静置时间
            SendPack pack_17 = GetEqualizationParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_17);
            //休眠截止电压
            SendPack pack_18 = ReadSingleHibernateParameter(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_18);
            //MOSFET温度
            SendPack pack_19 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_19);
            //环境温度
            SendPack pack_20 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            bmsUIManager.Transfer_Enqueue(pack_20);
        }
        /// <summary>
        /// Sends function code 0x00 with an empty payload. Cmd is set to the same code so the pack
        /// carries the request type next to its raw bytes.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte fun;
            fun = 0x00;
            byte[] command = GenCommand(new byte[0], adr, fun);
            sendpack.Command = command;
            sendpack.Cmd = fun;
            return sendpack;
        }
        /// <summary>
        /// Builds the same frame as GetProtocolSerials: function code 0x00, an empty payload and
        /// the given address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendpack = new SendPack();
            byte fun;
            fun = 0x00;
            byte[] command = GenCommand(new byte[0], adr, fun);
            sendpack.Command = command;
            sendpack.Cmd = fun;
            return sendpack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        /// <summary>
        /// Queries the device address with function code 0x71 and no payload. The frame is still
        /// addressed to adr, so the caller must already know an address the device answers on.
        /// </summary>
        public SendPack GetAddress(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte fun;
            fun = 0x71;
            byte[] command = GenCommand(new byte[0], adr, fun);
            sendpack.Command = command;
            sendpack.Cmd = fun;
            return sendpack;
        }

        /// <summary>
        /// Uses function code 0x70 with a one-byte payload. The frame is sent to the instance's
        /// current Adr, while the byte written comes from the settings table.
        /// </summary>
        public SendPack SetAddress(Model.BMS Instance)
        {
            SendPack sendpack = new SendPack();
            byte fun;
            fun = 0x70;
            byte[] tmp = new byte[1];
            // Takes the value from entry 2 of system config group 7. Convert.ToByte throws when
            // that value cannot be converted to a number from 0 to 255, for example 256 or a
            // negative value, so no pack is built.
            tmp[0] = Convert.ToByte(Instance.SystemCfgs[7].Configs[2].SetValue);
            byte[] command = GenCommand(tmp, Instance.Adr, fun);
            sendpack.Command = command;
            sendpack.Cmd = fun;
            return sendpack;
        }
    }
}
