/*
 * Builds command packets for a battery management board and hands them to the shared TaskManager
 * for transfer. SetParamSetting and GetParamSetting each reset the BmsInstance.ReadStatu progress
 * text, then build fifteen parameter packets and enqueue them one after another in a fixed order.
 * The C_0xF*H methods each return a single packet: F0, F2 and F4 carry no payload, while F1, F3
 * and F5 carry a compensation pair taken from system configuration. Every packet is framed by
 * GenCommand with a device address and a one-byte command code, and the same code is stored in
 * SendPack.Cmd.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Linq;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT050_GJ_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Writes all fifteen protection and setting groups. Each Set* builder receives the whole
        /// BmsInstance, so the packets carry the values held on that instance at the time of this
        /// call.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager comes from the container rather than a field, so every call here
            // enqueues onto whatever instance BootStrapper resolves.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            // Progress text is the localized "Writing" resource followed by "(0/15)"; the 15
            // matches the number of packets enqueued below, so adding or removing a group should
            // change this count too.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(0/15)";
            // Each builder call is immediately followed by its enqueue, so the enqueue order below
            // is the order of the groups in this method.
            SendPack overCharge = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(overCharge);


            SendPack overDisCharge = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(overDisCharge);

            SendPack totalOverCharge = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalOverCharge);

            SendPack totalOverDisCharge = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalOverDisCharge);


            SendPack chargeOvercurrent = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(chargeOvercurrent);

            SendPack dischargeOverCurrent1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(dischargeOverCurrent1);

            SendPack dischargeOverCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(dischargeOverCurrent2);


            SendPack batteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(batteryAlarm);

            SendPack batteryHighTemperature = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batteryHighTemperature);

            SendPack batteryLowTemperature = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(batteryLowTemperature);


            SendPack shortCircuit = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(shortCircuit);


            SendPack equalization = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(equalization);

            SendPack singleHibernate = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(singleHibernate);

            SendPack mosfet = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(mosfet);

            SendPack environment = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(environment);
        }

        /// <summary>
        /// Reads the same fifteen groups that SetParamSetting writes. The Read* builders receive
        /// only the device address, because a read request carries no parameter values.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();

            // Uses the "Reading" resource with the same "(0/15)" counter as the write path.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(0/15)";
            SendPack overCharge = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(overCharge);


            SendPack overDisCharge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(overDisCharge);

            // The read order puts total over-discharge before total over-charge, which is the
            // reverse of the write order in SetParamSetting.
            SendPack totalOverDisCharge = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalOverDisCharge);

            SendPack totalOverCharge = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalOverCharge);

            SendPack chargeOvercurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(chargeOvercurrent);

            SendPack dischargeOverCurrent1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(dischargeOverCurrent1);

            SendPack dischargeOverCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(dischargeOverCurrent2);

            SendPack batteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(batteryAlarm);

            SendPack batteryHighTemperature = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(batteryHighTemperature);

            SendPack batteryLowTemperature = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(batteryLowTemperature);


            SendPack shortCircuit = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(shortCircuit);


            // Unlike its neighbours, the equalization request comes from a Get* builder, but it
            // takes the address in the same way.
            SendPack equalization = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(equalization);

            SendPack singleHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singleHibernate);

            SendPack mosfet = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(mosfet);

            SendPack environment = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(environment);
        }

        /// <summary>
        /// Builds a packet with command 0xF0 and an empty payload. The frame is addressed to
        /// BmsInstance.Adr, and the data argument plays no part in the result.
        /// </summary>
        public override object C_0xF0H(object data)
        {
            SendPack overCharge = new SendPack();
            byte cmd = (byte)0xF0;
            // An empty array means GenCommand frames only the address and command code.
            byte[] bytes = GenCommand(new byte[] { }, BmsInstance.Adr, cmd);
            overCharge.Command = bytes;
            overCharge.Cmd = cmd;
            return overCharge;
        }

        /// <summary>
        /// Command 0xF1 carries the first compensation pair from system configuration.
        /// </summary>
        public override object C_0xF1H(object data)
        {
            SendPack overCharge = new SendPack();
            byte cmd = (byte)0xF1;

            // The cell setting is converted to bytes as it is stored, with no scaling.
            byte[] resistance = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue1Cell").SetValue);
            // The resistance is multiplied by 1000 before conversion. For example, a SetValue of
            // 2.5 becomes 2500 and is then passed to Int2ByteArray.
            byte[] resistanceValue = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue1Resistance").SetValue * 1000d);
            // The payload order is the cell bytes first, then the scaled resistance bytes.
            byte[] parameter = resistance.Concat(resistanceValue).ToArray();
            byte[] bytes = GenCommand(parameter, BmsInstance.Adr, cmd);
            overCharge.Command = bytes;
            overCharge.Cmd = cmd;
            return overCharge;
        }

        /// <summary>
        /// Same layout as C_0xF0H, but with command code 0xF2 and no payload.
        /// </summary>
        public override object C_0xF2H(object data)
        {
            SendPack overCharge = new SendPack();
            byte cmd = (byte)0xF2;
            byte[] bytes = GenCommand(new byte[] { }, BmsInstance.Adr, cmd);
            overCharge.Command = bytes;
            overCharge.Cmd = cmd;
            return overCharge;
        }

        /// <summary>
        /// Same as C_0xF1H but reads the CompensationValue2 keys and uses command 0xF3. The
        /// resistance is again scaled by 1000.
        /// </summary>
        public override object C_0xF3H(object data)
        {
            SendPack overCharge = new SendPack();
            byte cmd = (byte)0xF3;

            byte[] resistance = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue2Cell").SetValue);
            byte[] resistanceValue = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue2Resistance").SetValue * 1000d);
            byte[] parameter = resistance.Concat(resistanceValue).ToArray();
            byte[] bytes = GenCommand(parameter, BmsInstance.Adr, cmd);
            overCharge.Command = bytes;
            overCharge.Cmd = cmd;
            return overCharge;
        }

        /// <summary>
        /// Payload-free request with command code 0xF4.
        /// </summary>
        public override object C_0xF4H(object data)
        {
            SendPack overCharge = new SendPack();
            byte cmd = (byte)0xF4;
            byte[] bytes = GenCommand(new byte[] { }, BmsInstance.Adr, cmd);
            overCharge.Command = bytes;
            overCharge.Cmd = cmd;
            return overCharge;
        }

        /// <summary>
        /// Third compensation pair, using the CompensationValue3 keys and command 0xF5. It is built
        /// the same way as F1 and F3.
        /// </summary>
        public override object C_0xF5H(object data)
        {
            SendPack overCharge = new SendPack();
            byte cmd = (byte)0xF5;

            byte[] resistance = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue3Cell").SetValue);
            byte[] resistanceValue = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue3Resistance").SetValue * 1000d);
            byte[] parameter = resistance.Concat(resistanceValue).ToArray();
            byte[] bytes = GenCommand(parameter, BmsInstance.Adr, cmd);
            overCharge.Command = bytes;
            overCharge.Cmd = cmd;
            return overCharge;
        }

        /// <summary>
        /// Unlike the C_0xF*H methods, this uses the address passed in rather than BmsInstance.Adr.
        /// It sends command 0x00 with an empty payload.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = (byte)0x00;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Builds the same packet as GetProtocolSerials: command 0x00 with an empty payload to the
        /// given address. The language, protocol type and start/end range do not change the bytes
        /// produced.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendPack = new SendPack();
            byte cmd = (byte)0x00;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Returns null instead of a packet, so anything that enqueues or sends this result has to
        /// handle null.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
    }
}
