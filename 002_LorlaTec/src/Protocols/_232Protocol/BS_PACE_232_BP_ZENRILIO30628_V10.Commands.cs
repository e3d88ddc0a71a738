/*
 * Provides the batch parameter read and write entry points of this RS-232 protocol class for one
 * battery management board. SetParamSetting and GetParamSetting each build fifteen requests, one
 * per parameter group, from the shared BmsInstance. They queue those requests in order on the
 * TaskManager resolved from BootStrapper, after setting the progress text in ReadStatu to a
 * zero-of-fifteen count. Write requests take the whole BmsInstance, while read requests take only
 * its address. The remaining overrides return a command-0 pack, return null, or throw
 * NotImplementedException.
 */
using System;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using LorlaTec.Model;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_ZENRILIO30628_V10 : RS232Protocal
    {
        /// <summary>
        /// Each Set helper receives the whole BmsInstance and returns a request that goes straight
        /// to Transfer_Enqueue, so the groups enter the queue in exactly the order listed here.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved from BootStrapper on every call rather than held in a
            // field.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The count starts at 0 of 15, matching the fifteen requests queued below. The label
            // comes from the "Writing" string resource, so its wording follows the current
            // resource language.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing")
                + "(0/15)";

            var task1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task1);

            var task2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task2);

            var task3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task3);

            var task4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task4);

            var task5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task5);

            var task6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(task6);

            var task7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(task7);

            var task9 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(task9);

            var task10 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task10);

            var task11 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task11);

            var task12 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task12);

            var task13 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task13);

            var task14 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(task14);

            var task15 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task15);

            var task16 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(task16);
        }

        /// <summary>
        /// Mirrors SetParamSetting for reading: fifteen read requests are queued, each built from
        /// BmsInstance.Adr alone, so only the board address has to be set before calling.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Same zero-of-fifteen start as the write path, but labelled with the "Reading"
            // resource.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading")
                + "(0/15)";
            var task1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task1);

            var task2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task2);

            // Here the total over-discharge group is queued before the total over-charge group,
            // the reverse of the write order in SetParamSetting.
            var task3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task3);

            var task4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task4);

            var task5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task5);

            var task6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task6);

            var task7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task7);

            var task9 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task9);

            var task10 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task10);

            var task11 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task11);

            var task12 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task12);

            // The equalization group is fetched through GetEqualizationParameters rather than a
            // Read-named helper, and it likewise takes only the address.
            var task13 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task13);

            var task14 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task14);

            var task15 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task15);

            var task16 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(task16);
        }

        #region Unimplement Method
        /// <summary>
        /// Builds a frame through GenCommand with an empty payload and command byte 0 for the given
        /// address. It then stores the same byte in Cmd next to the encoded frame in Command.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0;
            var command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Language, protocol type and the start and end range are not used. The result is the same
        /// empty-payload, command-0 pack that GetProtocolSerials builds for the address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0;
            var command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// From here to the end of the region, every builder throws NotImplementedException. A
        /// caller that requests any of these groups from this protocol must catch that exception or
        /// avoid the call.
        /// </summary>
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
        #endregion

        /// <summary>
        /// Connecting, polling or analysing a CAN_OBJ through this RS-232 protocol raises
        /// NotImplementedException whatever arguments are passed.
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

        /// <summary>
        /// Returns null instead of a pack, so a caller must check for null before reading Command
        /// or Cmd.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }

        /// <summary>
        /// Both CAN MOSFET switches throw NotImplementedException, whichever mosctrl value and
        /// address are passed.
        /// </summary>
        public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }

        public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// MCU information likewise throws NotImplementedException for every address.
        /// </summary>
        public override SendPack GetMCUInfo(byte adr)
        {
            throw new NotImplementedException();
        }
    }
}
