/*
 * Builds request packets for one RS-232 battery-management protocol and queues batches of
 * parameter writes or reads on the shared TaskManager. SetParamSetting and GetParamSetting each
 * first set BmsInstance.ReadStatu to a localized progress text ending in "(0/15)", then build
 * fifteen packets and enqueue each one as soon as it is built. The queue order therefore matches
 * the call order. The query builders turn a command byte and an optional payload into a framed
 * SendPack through GenCommand, using the device address passed in.
 */
#pragma warning disable 1591

namespace LorlaTec.Protocols._232Protocol
{
    using LorlaTec.Abstract;
    using LorlaTec.Enums;
    using LorlaTec.Interface;
    using LorlaTec.Model;
    using LorlaTec.Model.Setting;
    using LorlaTec.Service;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Pace协议版本
    /// </summary>
    public partial class TALREBEX_232_RENNOLIA_V12 : RS232Protocal
    {
        #region 参数设置

        /// <summary>
        /// Writes go out in the fixed order below. The "15" in the progress text is hard-coded, so
        /// adding or removing a queued packet leaves the displayed total out of step with the real
        /// count.
        /// </summary>
        public override void SetParamSetting()
        {
            var tm = BootStrapper.Resolve<TaskManager>();
            var strReading = ResourceManager.Current.GetStringResourceByKey("Writing");
            // The counter starts at 0 and is built from the "Writing" string resource plus
            // "(0/15)".
            BmsInstance.ReadStatu = strReading + "(0/" + 15 + ")";

            // Each write builder takes the whole BmsInstance, where the values to send are held,
            // not just its address.
            var SOVC = this.SetSingleOverChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(SOVC);

            var SOVDC = this.SetSingleOverDisChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(SOVDC);

            var TotalOCV = this.SetTotalOverChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(TotalOCV);

            var TotalODCV = this.SetTotalOverDisChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(TotalODCV);

            var COC = this.SetChargeOverCurrentParameters(BmsInstance);
            tm.Transfer_Enqueue(COC);

            var DOC1 = this.SetDisChargeOverCurrent1Parameters(BmsInstance);
            tm.Transfer_Enqueue(DOC1);

            var DOC2 = this.SetDisChargeOverCurrent2Parameters(BmsInstance);
            tm.Transfer_Enqueue(DOC2);

            var FV = this.SetFullParametersAndBatteryAlarm(BmsInstance);
            tm.Transfer_Enqueue(FV);

            var BHTC = this.SetBatteryHighTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(BHTC);

            var BLTC = this.SetBatteryLowTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(BLTC);

            var SCD = this.SetShortCircuitDelayParameters(BmsInstance);
            tm.Transfer_Enqueue(SCD);

            var EP = this.SetEqualizationParameters(BmsInstance);
            tm.Transfer_Enqueue(EP);

            var SHP = this.SetSingleHibernateParameter(BmsInstance);
            tm.Transfer_Enqueue(SHP);

            var SMC1 = this.SetMOSFETHighTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(SMC1);

            var SMC2 = this.SetAmbientTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(SMC2);
        }
        #endregion

        #region 参数读取

        /// <summary>
        /// Read counterpart of SetParamSetting, also fifteen packets, with the progress text built
        /// from the "Reading" resource.
        /// </summary>
        public override void GetParamSetting()
        {
            var tm = BootStrapper.Resolve<TaskManager>();
            var strReading = ResourceManager.Current.GetStringResourceByKey("Reading");
            BmsInstance.ReadStatu = strReading + "(0/" + 15 + ")";

            // Read builders need only BmsInstance.Adr because a read request carries no parameter
            // values.
            var RSOVC = this.ReadSingleOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RSOVC);

            var RSOVDC = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RSOVDC);

            var RToccv = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RToccv);

            var RTODCV = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RTODCV);


            var RCOC = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RCOC);

            var RDOC1 = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RDOC1);

            var RDOC2 = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RDOC2);

            var RFV = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            tm.Transfer_Enqueue(RFV);

            var RBHTC = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RBHTC);

            var RBLTC = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RBLTC);

            var RSCD = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RSCD);

            // Equalization uses a Get-prefixed builder, unlike the other Read-prefixed calls in
            // this sequence.
            var REP = this.GetEqualizationParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(REP);

            var RSHP = this.ReadSingleHibernateParameter(BmsInstance.Adr);
            tm.Transfer_Enqueue(RSHP);

            var RSMC1 = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RSMC1);

            var RSMC2 = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(RSMC2);
        }
        #endregion

        #region 协议信息读取

        /// <summary>
        /// Command 0x60 with an empty payload, framed for address adr.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack package = new SendPack();
            byte cmd = 0x60;
            var command = GenCommand(new byte[] { }, adr, cmd);
            package.Command = command;
            package.Cmd = cmd;
            return package;
        }

        /// <summary>
        /// The payload for command 0x61 has three header bytes: a language flag (0x00 for ZH_CN,
        /// 0x01 for any other language), a list selector (0x00 for CAN, 0x01 for 485) and an item
        /// count. One ProtocolSerial byte per item follows.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack package = new SendPack();
            byte cmd = 0x61;
            // If num is 0 or less, or protocolType is neither CAN nor _485, neither branch runs.
            // The method then returns a bare SendPack with no Command or Cmd set.
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // If fewer than num items remain after start, num is cut to list.Count.
                list = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                // The buffer is sized after num is cut, so every slot after the header is filled.
                // For example, start=2, num=5 and a 4-item list give Skip(2) → 2 items, num=2,
                // data length 5.
                byte[] data = new byte[num + 3];
                data[0] = (language == LanguageTypeEnum.ZH_CN) ? (byte)0x00 : (byte)0x01;
                data[1] = 0x00;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    // Serials are copied in list order, starting just after the three header
                    // bytes.
                    data[i + 3] = list[i].ProtocolSerial;
                }
                // PackCommand keeps this unframed payload next to the framed Command.
                byte[] command = GenCommand(data, adr, cmd);

                package.Command = command;
                package.Cmd = cmd;
                package.PackCommand = data;

                return package;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> list = new List<ProtocolItem>();
                // Same steps as the CAN branch, but items come from RS485ProtocolList and the
                // selector byte is 0x01.
                list = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = list.Count;
                byte[] data = new byte[num + 3];
                data[0] = (language == LanguageTypeEnum.ZH_CN) ? (byte)0x00 : (byte)0x01;
                data[1] = 0x01;
                data[2] = (byte)num;
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = list[i].ProtocolSerial;
                }

                byte[] command = GenCommand(data, adr, cmd);
                package.Command = command;
                package.Cmd = cmd;
                package.PackCommand = data;
                return package;
            }

            return package;
        }

        /// <summary>
        /// Command 0x7B with an empty payload.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack package = new SendPack();
            byte cmd = 0x7B;
            var command = GenCommand(new byte[] { }, adr, cmd);
            package.Command = command;
            package.Cmd = cmd;
            return package;
        }
        #endregion

        #region 获取Pace版本信息

        /// <summary>
        /// Command 0xC6 with an empty payload. In this file it is the only builder that marks its
        /// packet with IsPolling.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack package = new SendPack();
            byte cmd = 0xC6;
            var command = GenCommand(new byte[] { }, adr, cmd);
            package.Command = command;
            package.Cmd = cmd;
            package.IsPolling = true;
            return package;
        }
        #endregion
    }
}
#pragma warning restore 1591
