/*
 * Queues the batch of parameter write or read requests for this RS-232 battery-management
 * protocol, and builds the frames for the protocol-serial and protocol-name queries. The setting
 * and reading methods each resolve the shared task manager and set the device's localized status
 * text with a "(0/15)" counter. Each then calls fifteen per-group builders and passes every
 * resulting SendPack to Transfer_Enqueue, one after another. The write builders take the whole
 * BmsInstance, so its current values go into the frames. The read builders take only the station
 * address.
 */
namespace LorlaTec.Protocols._232Protocol
{
    using LorlaTec.Abstract;

    public partial class BS_PACE_232_WL_V10 : RS232Protocal
    {
        /// <summary>
        /// Works from the values already held in BmsInstance, so those must be filled in before
        /// this is called. Each parameter group becomes its own SendPack and is queued in the order
        /// below, fifteen in all.
        /// </summary>
        public override void SetParamSetting()
        {
            // The task manager is resolved from the bootstrapper on every call instead of being
            // kept in a field.
            Model.TaskManager service = Service.BootStrapper.Resolve<Model.TaskManager>();
            // The status is set before the first pack is queued, so the counter starts at 0. The
            // total of 15 is a literal here, so adding or removing a pack below also means
            // changing this text.
            base.BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            Interface.SendPack item = this.SetSingleOverChargeParameters(base.BmsInstance);
            service.Transfer_Enqueue(item);
            Interface.SendPack pack3 = this.SetSingleOverDisChargeParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack3);
            Interface.SendPack pack4 = this.SetTotalOverChargeParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack4);
            Interface.SendPack pack5 = this.SetTotalOverDisChargeParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack5);
            Interface.SendPack pack6 = this.SetChargeOverCurrentParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack6);
            Interface.SendPack pack7 = this.SetDisChargeOverCurrent1Parameters(base.BmsInstance);
            service.Transfer_Enqueue(pack7);
            Interface.SendPack pack8 = this.SetDisChargeOverCurrent2Parameters(base.BmsInstance);
            service.Transfer_Enqueue(pack8);
            Interface.SendPack pack9 = this.SetFullParametersAndBatteryAlarm(base.BmsInstance);
            service.Transfer_Enqueue(pack9);
            Interface.SendPack pack10 = this.SetBatteryHighTemperatureParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack10);
            Interface.SendPack pack11 = this.SetBatteryLowTemperatureParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack11);
            Interface.SendPack pack12 = this.SetShortCircuitDelayParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack12);
            Interface.SendPack pack13 = this.SetEqualizationParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack13);
            Interface.SendPack pack14 = this.SetSingleHibernateParameter(base.BmsInstance);
            service.Transfer_Enqueue(pack14);
            Interface.SendPack pack15 = this.SetMOSFETHighTemperatureParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack15);
            Interface.SendPack pack16 = this.SetAmbientTemperatureParameters(base.BmsInstance);
            service.Transfer_Enqueue(pack16);
        }

        /// <summary>
        /// Mirrors SetParamSetting but sends no values, only the address. The total over-discharge
        /// read is queued before the total over-charge read, the reverse of the write order, so any
        /// handling that relies on arrival order must allow for this.
        /// </summary>
        public override void GetParamSetting()
        {
            Model.TaskManager service = Service.BootStrapper.Resolve<Model.TaskManager>();
            // The same hard-coded total of 15 applies here and must match the number of read packs
            // queued below.
            base.BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            Interface.SendPack item = this.ReadSingleOverChargeParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(item);
            Interface.SendPack pack3 = this.ReadSingleOverDisChargeParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack3);
            Interface.SendPack pack4 = this.ReadTotalOverDisChargeParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack4);
            Interface.SendPack pack5 = this.ReadTotalOverChargeParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack5);
            Interface.SendPack pack6 = this.ReadChargeOverCurrentParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack6);
            Interface.SendPack pack7 = this.ReadDisChargeOverCurrent1Parameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack7);
            Interface.SendPack pack8 = this.ReadDisChargeOverCurrent2Parameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack8);
            Interface.SendPack pack9 = this.ReadFullParametersAndBatteryAlarm(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack9);
            Interface.SendPack pack10 = this.ReadBatteryHighTemperatureParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack10);
            Interface.SendPack pack11 = this.ReadBatteryLowTemperatureParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack11);
            Interface.SendPack pack12 = this.ReadShortCircuitDelayParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack12);
            Interface.SendPack pack13 = this.GetEqualizationParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack13);
            Interface.SendPack pack14 = this.ReadSingleHibernateParameter(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack14);
            Interface.SendPack pack15 = this.ReadMOSFETHighTemperatureParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack15);
            Interface.SendPack pack16 = this.ReadAmbientTemperatureParameters(base.BmsInstance.Adr);
            service.Transfer_Enqueue(pack16);
        }

        /// <summary>
        /// Builds a frame with an empty payload and command byte 0 for the given address. Cmd keeps
        /// that command byte beside the framed bytes in Command.
        /// </summary>
        public override Interface.SendPack GetProtocolSerials(byte adr)
        {
            Interface.SendPack pack = new Interface.SendPack();
            byte cmd = 0;
            // The empty array means GenCommand receives a zero-length payload, so the frame
            // carries only the address and command.
            byte[] data = base.GenCommand(new byte[0], adr, cmd);
            pack.Command = data;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Produces exactly the same frame as GetProtocolSerials. The language, protocolType, start
        /// and end arguments are not used, so for a given adr every call yields identical bytes.
        /// </summary>
        public override Interface.SendPack GetProtocolNames(Model.Setting.LanguageTypeEnum language, Model.Setting.ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            Interface.SendPack pack = new Interface.SendPack();
            byte cmd = 0;
            byte[] data = base.GenCommand(new byte[0], adr, cmd);
            pack.Command = data;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Returns null for every address, so callers must check the result before queuing it or
        /// reading its Command.
        /// </summary>
        public override Interface.SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
    }
}
