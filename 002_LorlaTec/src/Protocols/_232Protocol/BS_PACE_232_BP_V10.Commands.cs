/*
 * Builds and queues the parameter read and write requests for one RS232 battery-management
 * protocol. SetParamSetting and GetParamSetting each resolve the shared TaskManager, put a
 * localized progress text on BmsInstance, and enqueue one SendPack per parameter group. Each
 * SendPack comes from one of the class's per-group builders. Write builders take the whole
 * BmsInstance, so they can encode its current setting values; read builders only need its address.
 * GetProtocolSerials and GetProtocolNames frame a request through GenCommand with command byte
 * 0x00 and an empty payload.
 */
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel;
using System;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    ///  该厂家的协议
    /// </summary>
    public partial class BS_PACE_232_BP_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Pushes the settings held in BmsInstance to the device as fifteen separate write packets.
        /// Each packet is built and enqueued before the next one is built, so the packets enter the
        /// TaskManager in the order they appear here.
        /// </summary>
        public override void SetParamSetting()
        {           

            // The TaskManager comes from the bootstrapper's container rather than being stored on
            // the protocol, so every packet here goes into that resolved manager's queue.
            TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();

            // The status starts at zero of fifteen. That denominator matches the number of packets
            // enqueued below: pack through pack9 is ten, plus pack11 through pack15 is five.
            // Adding or removing a group means changing this text, and the matching text in
            // GetParamSetting, to keep the progress consistent.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Every builder receives the same BmsInstance, so each packet reflects the values on
            // it at the moment this method runs. Changes made to the BMS after the call do not
            // reach packets already built.
            var pack = this.SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack);

            var pack1 = this.SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack1);

            var pack2 = this.SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack2);

            var pack3 = this.SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack3);

            var pack4 = this.SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack4);

            var pack5 = this.SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack5);

            var pack6 = this.SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack6);

            // The full-charge parameters and the battery alarm share one packet rather than having
            // one each.
            var pack7 = this.SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack7);

            var pack8 = this.SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack8);

            var pack9 = this.SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack9);

            var pack11 = this.SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack11);

            // Equalization is written with a Set builder here and read with a Get-named builder in
            // GetParamSetting, while the other groups pair Set with Read.
            var pack12 = this.SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack12);

            var pack13 = this.SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack13);

            var pack14 = this.SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack14);

            var pack15 = this.SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack15);

        }

        /// <summary>
        /// Requests the same fifteen parameter groups from the device. Only the address is needed
        /// to build each read request. The replies are not handled here; this method only queues
        /// the requests.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = Service.BootStrapper.Resolve<TaskManager>();

            // Uses the Reading resource key with the same zero-of-fifteen counter that
            // SetParamSetting uses for writing.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            var pack = this.ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack);

            var pack1 = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack1);

            // Total over-discharge is requested before total over-charge, the reverse of the order
            // SetParamSetting writes them in. Any step that relies on reply order must allow for
            // this.
            var pack2 = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);

            var pack3 = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack3);

            var pack4 = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);

            var pack5 = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack5);

            var pack6 = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack6);

            var pack7 = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);

            var pack8 = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack8);

            var pack9 = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);

            var pack11 = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);

            var pack12 = this.GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack12);

            var pack13 = this.ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack13);

            var pack14 = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack14);

            var pack15 = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// Wraps a framed request with command byte 0x00 in a SendPack. The raw frame goes in
        /// Command and the bare command byte goes in Cmd, so callers can see which request was sent
        /// without parsing the frame.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            // The payload is an empty array. GenCommand receives the payload, address and command
            // code, so the device address given by the caller decides which unit the frame is
            // meant for.
            byte[] data = this.GenCommand(new byte[] { }, adr, cmd);
            pack.Command = data;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Returns a frame identical to GetProtocolSerials: the same command byte 0x00 and an empty
        /// payload for the given address. The language, protocol type and range arguments are not
        /// used in building it.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] data = this.GenCommand(new byte[] { }, adr, cmd);
            pack.Command = data;
            pack.Cmd = cmd;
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
        ///  该厂家不支持该功能
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Callers get null instead of a SendPack, so they must check for null before enqueuing
            // or reading Command from the result.
            return null;
        }

        public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }

        public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetMCUInfo(byte adr)
        {
            throw new NotImplementedException();
        }
    }
}
