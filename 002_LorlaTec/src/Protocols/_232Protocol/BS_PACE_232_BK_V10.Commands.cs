/*
 * Builds the RS-232 command packs for the BK V10 battery protocol. Each builder fills a SendPack
 * with the framed bytes from GenCommand(payload, address, command code) and the command code
 * itself. SetParamSetting and GetParamSetting resolve the shared TaskManager and queue sixteen
 * write packs or sixteen read packs for the current BmsInstance. SetMileage turns form and
 * configuration values into a 26-byte big-endian payload. Many of the other overrides throw
 * NotImplementedException, and the CAN members are not supported on this serial protocol.
 */
using System;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.Interface;
using LorlaTec.Enums;
using LorlaTec.Model.Setting;
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// BK V10协议
    /// </summary>
    public partial class BS_PACE_232_BK_V10 : RS232Protocal
    {
        /// <summary>
        /// 设置参数的明文查询命令
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager comes from the container on each call. Transfer_Enqueue only queues
            // a pack, so the calls below fix the order in which the sixteen write packs are
            // queued.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            // The "(0/16)" suffix matches the sixteen packs queued below, so adding or removing a
            // pack here should also change this count.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + @"(0/16)";

            // The Set builders take the whole BMS because they need both the address and the
            // edited values, and a builder fails while parsing if a form value is not numeric.
            SendPack SingleOverCharge = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SingleOverCharge);

            SendPack SingleOverDisCharge = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(SingleOverDisCharge);

            SendPack TotalOverCharge = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(TotalOverCharge);

            SendPack TotalOverDisCharge = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(TotalOverDisCharge);

            SendPack ChargeOverCurrent = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ChargeOverCurrent);

            SendPack DisChargeOverCurrent1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent1);

            SendPack DisChargeOverCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent2);

            SendPack FullParametersAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(FullParametersAndBatteryAlarm);

            SendPack BatteryHighTemperature = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(BatteryHighTemperature);

            SendPack BatteryLowTemperature = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(BatteryLowTemperature);

            SendPack ShortCircuitDelay = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ShortCircuitDelay);

            SendPack Equalization = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(Equalization);

            SendPack SingleHibernateParameter = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(SingleHibernateParameter);

            SendPack MOSFETHighTemperature = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(MOSFETHighTemperature);

            SendPack AmbientTemperature = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(AmbientTemperature);
            // The last pack is built by SetMileage with command 0xE8. Its values are read back by
            // GetSpecialPara (0xE9) in GetParamSetting.
            SendPack Mileage = SetMileage(BmsInstance);
            taskManager.Transfer_Enqueue(Mileage);
        }
        /// <summary>
        /// 读取参数的明文查询命令
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            // Same progress scheme as SetParamSetting, with sixteen read packs queued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + @"(0/16)";

            // The Read builders need only the device address, because their command payloads carry
            // no values.
            SendPack SingleOverCharge = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleOverCharge);

            SendPack SingleOverDisCharge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleOverDisCharge);

            // Here total over-discharge is queued before total over-charge, which is the reverse
            // of the order in SetParamSetting.
            SendPack TotalOverDisCharge = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(TotalOverDisCharge);

            SendPack TotalOverCharge = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(TotalOverCharge);

            SendPack ChargeOverCurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ChargeOverCurrent);

            SendPack DisChargeOverCurrent1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent1);

            SendPack DisChargeOverCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(DisChargeOverCurrent2);

            SendPack FullParametersAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(FullParametersAndBatteryAlarm);

            SendPack BatteryHighTemperature = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(BatteryHighTemperature);

            SendPack BatteryLowTemperature = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(BatteryLowTemperature);

            SendPack ShortCircuitDelay = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ShortCircuitDelay);

            // The equalization read goes through GetEqualizationParameters rather than a
            // Read-prefixed builder.
            SendPack Equalization = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(Equalization);

            SendPack SingleHibernateParameter = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(SingleHibernateParameter);

            SendPack MOSFETHighTemperature = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(MOSFETHighTemperature);

            SendPack AmbientTemperature = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(AmbientTemperature);

            // The sixteenth read uses GetSpecialPara (0xE9), not GetMileage, because GetMileage
            // throws NotImplementedException.
            SendPack Mileage = GetSpecialPara(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(Mileage);

        }

        public override SendPack GetProtocolSerials(byte adr)
        {
            // A query with command code 0x00 and an empty payload, so only the address and command
            // go into the frame.
            SendPack Sendpack = new SendPack();
            byte cmd = 0x00;
            byte[] packey = GenCommand(new byte[] { }, adr, cmd);
            Sendpack.Command = packey;
            Sendpack.Cmd = cmd;
            return Sendpack;
        }
        /// <summary>
        /// The language, protocolType, start and end parameters are ignored, and the pack built is
        /// byte-for-byte the same as GetProtocolSerials for the same address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack Sendpack = new SendPack();
            byte cmd = 0x00;
            byte[] packey = GenCommand(new byte[] { }, adr, cmd);
            Sendpack.Command = packey;
            Sendpack.Cmd = cmd;
            return Sendpack;
        }

        /// <summary>
        /// Reads back the block that SetMileage writes, sending command 0xE9 with no payload.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack Sendpack = new SendPack();
            byte cmd = 0xE9;
            byte[] packey = GenCommand(new byte[] { }, adr, cmd);
            Sendpack.Command = packey;
            Sendpack.Cmd = cmd;
            return Sendpack;
        }

        /// <summary>
        /// This method and the overrides after it up to GetSatelliteNumOfBoard throw
        /// NotImplementedException. A caller using this protocol gets an exception instead of a
        /// pack.
        /// </summary>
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

        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 设置里程告警保护回复值
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public override SendPack SetMileage(BMS Instance)
        {
            SendPack Sendpack = new SendPack();
            // Command 0xE8 carries thirteen 16-bit values, each sent high byte first. The pairs
            // are read from the source lists in the order FormCfg1 0,2,1,3, then
            // BmsCfgs[0].Configs[3] and BmsCfgs[2].Configs[6], then FormCfg2 4,0,2,1,3,5,6, and
            // that order is what the device receives.
            byte cmd = 0xE8;
            //发送数据
            var uByte12 = new byte[26]
            {
                    (byte)((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000) >> 8),(byte)((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000)),
                    (byte)((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000) >> 8),(byte)((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000)),
                    (byte)((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000) >> 8),(byte)((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000)),
                    (byte)((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000) >> 8),(byte)((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000)),
                    (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue) >> 8),(byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue)),
                    (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue) >> 8),(byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue)),
                    (byte)((int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10) >> 8),(byte)((int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10)),//单体充电过温
                    (byte)((int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10) >> 8),(byte)((int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10)),//总体充电过温
                    (byte)((int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10) >> 8),(byte)((int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10)),
                    (byte)((int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10) >> 8),(byte)((int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10)),
                    (byte)((int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10) >> 8),(byte)((int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10)),
                    (byte)((int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10) >> 8),(byte)((int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10)),
                    (byte)((int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10) >> 8),(byte)((int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10)),

            };

            // double.Parse uses the current culture and throws on empty or non-numeric text before
            // this point. In that case no pack is returned and SetParamSetting stops before
            // queueing this pack.
            byte[] packey = GenCommand(uByte12, Instance.Adr, cmd);

            Sendpack.Command = packey;
            Sendpack.Cmd = cmd;
            return Sendpack;
        }

        /// <summary>
        /// This throws NotImplementedException. GetParamSetting reads these values through
        /// GetSpecialPara instead.
        /// </summary>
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

        #region CAN解析
        /// <summary>
        /// The CAN entry points in this region throw NotImplementedException, because this class
        /// talks only over the RS-232 command path.
        /// </summary>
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
        #endregion CAN解析

        /// <summary>
        /// Returns null instead of throwing, so a caller must check the result before using Command
        /// or Cmd.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        /// <summary>
        /// CAN的MOS管控制
        /// </summary>
        public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
        {
            // Like the discharge variant below it, this throws NotImplementedException, so neither
            // MOSFET can be switched through CAN with this protocol.
            throw new NotImplementedException();
        }

        public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This throws NotImplementedException, the same as the other unsupported queries above.
        /// </summary>
        public override SendPack GetMCUInfo(byte adr)
        {
            throw new NotImplementedException();
        }
    }
}
