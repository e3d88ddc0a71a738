/*
 * Internal contract for a battery management protocol. Every member except AnalyseData and
 * InitMonitoringData builds the request for one device operation and returns it as a SendPack.
 * Read and get requests mostly take the device address byte, while most set requests take a BMS
 * object and no separate address. AnalyseData is the only member that takes a received RecivePack.
 */
using Newtonsoft.Json.Linq;
using LorlaTec.Enums;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Protocols;
using System;

namespace LorlaTec.Interface
{
    internal interface IBMS
    {
        /// <summary>
        /// The command byte is chosen by the caller rather than fixed by the method.
        /// </summary>
        SendPack GetPACKAnalog(byte adr, byte command);
        SendPack GetPACKAlarms(byte adr, byte command);
        SendPack GetPACKNum(byte adr);
        /// <summary>
        /// ControlCategory aliases share values, so an implementation sees only the number, such as
        /// 0x08, not which name was passed.
        /// </summary>
        SendPack ControlCommand(ControlCategory category, byte adr);
        SendPack ChargingMOSFETControl(bool MOSCtrl, byte adr);
        SendPack DisChargingMOSFETControl(bool MOSCtrl, byte adr);
        SendPack Hibernate(byte adr);
        SendPack ReadSingleHibernateParameter(byte adr);
        /// <summary>
        /// No is an int, wider than the byte address; how it is encoded is left to the
        /// implementation.
        /// </summary>
        SendPack ReadHistoryRecord(byte adr, int No);
        SendPack ReadSpecialHistoryRecord(byte adr, int No);
        SendPack ResetDefault(byte adr);
        SendPack SetCapacityReleasePercentage(BMS bms);
        SendPack GetPACKCapacityInfo(byte adr);
        SendPack SetPACKCapacityInfo(BMS bms);
        SendPack SetSingleHibernateParameter(BMS bms);
        SendPack CalibrationReferenceVoltage(BMS bms);
        SendPack CurrentZeroCalibration(BMS bms);
        SendPack CalibrationDisChargingCurrent(BMS bms);
        SendPack CalibrationChargingCurrent(BMS bms);
        SendPack CalibrationTotalVoltage(BMS bms);
        SendPack SetFullParametersAndBatteryAlarm(BMS bms);
        SendPack ReadFullParametersAndBatteryAlarm(byte adr);
        SendPack GetBMSDateTime(byte adr);
        /// <summary>
        /// Unlike most setters, this takes an address and a DateTime rather than a BMS object.
        /// </summary>
        SendPack SetBMSDateTime(byte adr, DateTime dateTime);
        SendPack ClearHistoryRecord(byte adr);
        SendPack ClearSpecialHistoryRecord(byte adr);
        SendPack SetNumberOfBattery(BMS bms);
        SendPack SetEqualizationParameters(BMS bms);
        SendPack GetEqualizationParameters(byte adr);
        SendPack SetTimedStorageInterval(BMS bms);
        /// <summary>
        /// This getter, like the timed-storage start and end members, takes no address parameter.
        /// </summary>
        SendPack GetTimedStorageInterval();
        SendPack SetTimedStorageStartTime(DateTime startTime);
        SendPack GetTimedStorageStartTime();
        SendPack SetTimedStorageEndTime(DateTime endTime);
        SendPack GetTimedStorageEndTime();
        SendPack SetNumberOfCharges(BMS bms);
        SendPack GetSoftwareVersionInformation(byte adr);
        SendPack GetProductInformation(byte adr);
        SendPack SetBMSProductInformation(BMS bms);
        SendPack SetPACKProductInformation(BMS bms);
        SendPack SetSingleOverChargeParameters(BMS bms);
        SendPack ReadSingleOverChargeParameters(byte adr);
        SendPack SetSingleOverDisChargeParameters(BMS bms);
        SendPack ReadSingleOverDisChargeParameters(byte adr);
        SendPack SetTotalOverChargeParameters(BMS bms);
        SendPack ReadTotalOverChargeParameters(byte adr);
        SendPack SetTotalOverDisChargeParameters(BMS bms);
        SendPack ReadTotalOverDisChargeParameters(byte adr);
        SendPack SetChargeOverCurrentParameters(BMS bms);
        SendPack ReadChargeOverCurrentParameters(byte adr);
        SendPack SetDisChargeOverCurrent1Parameters(BMS bms);
        SendPack ReadDisChargeOverCurrent1Parameters(byte adr);
        SendPack SetBatteryHighTemperatureParameters(BMS bms);
        SendPack ReadBatteryHighTemperatureParameters(byte adr);
        SendPack SetBatteryLowTemperatureParameters(BMS bms);
        SendPack ReadBatteryLowTemperatureParameters(byte adr);
        SendPack SetMOSFETHighTemperatureParameters(BMS bms);
        SendPack ReadMOSFETHighTemperatureParameters(byte adr);
        SendPack SetDisChargeOverCurrent2Parameters(BMS bms);
        SendPack ReadDisChargeOverCurrent2Parameters(byte adr);
        SendPack SetShortCircuitDelayParameters(BMS bms);
        SendPack ReadShortCircuitDelayParameters(byte adr);
        SendPack SetAmbientTemperatureParameters(BMS bms);
        SendPack ReadAmbientTemperatureParameters(byte adr);
        SendPack SetCurrentLimitParameters(BMS bms);
        SendPack ReadCurrentLimitParameters(byte adr);
        SendPack SetInverterProtocal(BMS bms);
        SendPack ReadInverterProtocal(byte adr);
        SendPack TestMode(byte adr);
        SendPack GetProtocolSerials(byte adr);
        /// <summary>
        /// ProtocolTypeEnum aliases such as RS232 and _232 equal CAN, so passing them requests the
        /// same list as CAN.
        /// </summary>
        SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end);
        SendPack GetSpecialPara(byte adr);
        /// <summary>
        /// The only member fed with received data; it returns nothing, so its results can only land
        /// in state held by the implementation.
        /// </summary>
        void AnalyseData(RecivePack rPack);
        /// <summary>
        /// Takes and returns nothing, so it can only prepare or reset state held by the
        /// implementation.
        /// </summary>
        void InitMonitoringData();
    }
}
