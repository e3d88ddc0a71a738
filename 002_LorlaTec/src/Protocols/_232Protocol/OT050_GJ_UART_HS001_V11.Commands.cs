/*
 * Builds the outgoing command packets for this RS232 battery-management protocol and hands them to
 * the TaskManager transfer queue. SetParamSetting and GetParamSetting each reset the BmsInstance
 * progress text to 0 of 15. They then enqueue fifteen write or read packets in a fixed order, one
 * per parameter group. The C_0xF0H to C_0xF5H handlers each wrap one command byte for the current
 * BmsInstance address: 0xF1, 0xF3 and 0xF5 carry cell and resistance compensation values from
 * system configuration, while 0xF0, 0xF2 and 0xF4 carry no payload. Every packet's bytes come from
 * GenCommand, which takes the payload, the address and the command byte.
 */
using System.Linq;
using System.Windows;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT050_GJ_UART_HS001_V11 : RS232Protocal
    {
        #region public
        /// <summary>
        /// Each Set... builder takes its values from BmsInstance and returns a packet that is
        /// enqueued at once, so the queue holds the groups in the order written here. There are
        /// exactly fifteen groups, matching the 15 in the progress text, so adding or removing a
        /// group means changing that total as well.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            //强制进度清0
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each packet is built and enqueued before the next builder runs, so earlier groups
            // are already queued when a later builder is called.
            var packsingleovercharge = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packsingleovercharge);
            var packsingleoverdischarge = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packsingleoverdischarge);
            var packtotaloverchage = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packtotaloverchage);
            var packtotaloverdischage = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packtotaloverdischage);
            var packchargeover = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packchargeover);
            var packdischargeover1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(packdischargeover1);
            var packdischargeover2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(packdischargeover2);
            var packfullandbatteryalarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(packfullandbatteryalarm);
            var packbathightemp = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packbathightemp);
            var packbatlowtemp = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packbatlowtemp);
            var packshortdelay = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packshortdelay);
            var packequalization = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packequalization);
            var packhibernate = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(packhibernate);
            var packmosfethigttemp = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packmosfethigttemp);
            var packesvtemp = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(packesvtemp);
        }
        /// <summary>
        /// Mirrors SetParamSetting, but the read builders need only the device address because a
        /// read request carries no parameter values. The fifteen requests again match the 0/15
        /// progress text.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            //强制进度清0
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var packsingleovercharge = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packsingleovercharge);
            var packsingleoverdischarge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packsingleoverdischarge);
            // Here total over-discharge is requested before total over-charge, the reverse of the
            // write sequence; the other thirteen groups are queued in the same order in both
            // methods.
            var packtotaloverdischage = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packtotaloverdischage);
            var packtotaloverchage = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packtotaloverchage);
            var packchargeover = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packchargeover);
            var packdischargeover1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packdischargeover1);
            var packdischargeover2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packdischargeover2);
            var packfullandbatteryalarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packfullandbatteryalarm);
            var packbathightemp = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packbathightemp);
            var packbatlowtemp = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packbatlowtemp);
            var packshortdelay = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packshortdelay);
            // The equalization read comes from GetEqualizationParameters rather than a Read...
            // builder, but it is enqueued in the same way and counts toward the fifteen.
            var packequalization = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packequalization);
            var packhibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packhibernate);
            var packmosfethigttemp = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packmosfethigttemp);
            var packesvtemp = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(packesvtemp);
        }
        /// <summary>
        /// The data argument is not used. The packet is command 0xF0 with an empty payload,
        /// addressed to BmsInstance.Adr.
        /// </summary>
        public override object C_0xF0H(object data)
        {
            SendPack packsingleovercharge = new SendPack();
            byte cmd = 0xF0;
            byte[] command = GenCommand(new byte[] { },BmsInstance.Adr, 0xF0);
            packsingleovercharge.Command = command;
            // Cmd is set to the same byte that was passed to GenCommand, so a change to one needs
            // the same change to the other.
            packsingleovercharge.Cmd = cmd;
            return packsingleovercharge;
        }
        public override object C_0xF1H(object data)
        {
            SendPack packtotaloverchange = new SendPack();
            byte cmd = 0xF1;
            // The payload is the cell compensation value followed by the resistance compensation
            // value multiplied by 1000, each converted by Int2ByteArray and joined in that order.
            // For example, a resistance setting of 0.25 becomes 250 before conversion. The
            // configuration is read each time this runs, so a changed setting goes into the next
            // packet built.
            byte[] myAry = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue1Cell").SetValue).Concat(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue1Resistance").SetValue * 1000d)).ToArray();
            byte[] command1 = GenCommand(myAry, BmsInstance.Adr, 0xF1);
            packtotaloverchange.Command = command1;
            packtotaloverchange.Cmd = cmd;
            return packtotaloverchange;
        }
        public override object C_0xF2H(object data)
        {
            SendPack packsingleoverdischage = new SendPack();
            byte cmd = 0xF2;
            // Like 0xF0, this sends no payload and ignores data; only the command byte differs.
            byte[] command = GenCommand(new byte[] { }, BmsInstance.Adr, 0xF2);
            packsingleoverdischage.Command = command;
            packsingleoverdischage.Cmd = cmd;
            return packsingleoverdischage;
        }
        public override object C_0xF3H(object data)
        {
            SendPack packchargeover = new SendPack();
            byte cmd = 0xF3;
            // Same payload layout as 0xF1, but it reads the CompensationValue2 settings. A
            // resistance of 1.2 becomes 1200 before conversion.
            byte[] myAry = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue2Cell").SetValue).Concat(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue2Resistance").SetValue * 1000d)).ToArray();
            byte[] command1 = GenCommand(myAry, BmsInstance.Adr, 0xF3);
            packchargeover.Command = command1;
            packchargeover.Cmd = cmd;
            return packchargeover;
        }
        public override object C_0xF4H(object data)
        {
            SendPack packtotaloverdischage = new SendPack();
            byte cmd = 0xF4;
            // No payload and data unused, like 0xF0 and 0xF2.
            byte[] command = GenCommand(new byte[] { }, BmsInstance.Adr, 0xF4);
            packtotaloverdischage.Command = command;
            packtotaloverdischage.Cmd = cmd;
            return packtotaloverdischage;
        }
        public override object C_0xF5H(object data) 
        {
            SendPack packdischargeover1 = new SendPack();
            byte cmd = 0xF5;
            // Third compensation set, in the same cell-then-resistance-times-1000 layout as 0xF1
            // and 0xF3.
            byte[] myAry = GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue3Cell").SetValue).Concat(GlobalMaster.Int2ByteArray(GlobalMaster.GetSystemConfig("CompensationValue3Resistance").SetValue * 1000d)).ToArray();
            byte[] command1 = GenCommand(myAry, BmsInstance.Adr, 0xF5);
            packdischargeover1.Command = command1;
            packdischargeover1.Cmd = cmd;
            return packdischargeover1;
        }
        /// <summary>
        /// Sends command 0x00 with no payload to the adr argument rather than BmsInstance.Adr, so a
        /// caller can address any device number.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr) 
        {
            SendPack packprotocalserials = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[]{ }, adr, 0x00);
            packprotocalserials.Command = command;
            packprotocalserials.Cmd = cmd;
            return packprotocalserials;
           
        }
        /// <summary>
        /// The language, protocolType, start and end arguments are all ignored, so the packet is
        /// byte-for-byte the same as the one GetProtocolSerials builds for the same adr.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr,int start, int end)
        {
            SendPack packprotocalnames = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[] { }, adr, 0x00);
            packprotocalnames.Command = command;
            packprotocalnames.Cmd = cmd;
            return packprotocalnames;
            
    }
        /// <summary>
        /// Returns null instead of a packet, so callers get nothing to enqueue and must check for
        /// null before using the result.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }
    }
    #endregion
}
