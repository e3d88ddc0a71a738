/*
 * Builds the request packets for a BMS on an RS-232 link and queues them for sending.
 * SetParamSetting turns the edited values held in the shared BmsInstance into sixteen write
 * packets and enqueues them in a fixed order on the TaskManager resolved from BootStrapper.
 * GetParamSetting enqueues sixteen read requests addressed to BmsInstance.Adr, the last of them
 * command 0xE9. Each packet is framed by GenCommand from a payload, an address and a command byte.
 * It is then returned in a SendPack that carries both the framed bytes and the bare command code.
 */
using Newtonsoft.Json;
using LorlaTec;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.IO.Ports;
using log4net;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_LS_V11 : RS232Protocal
    {
        /// <summary>
        /// Each Set* call reads its values from BmsInstance and returns one packet, which is queued
        /// at once. The device therefore receives the writes in the order of the calls below.
        /// </summary>
        public override void SetParamSetting()
        {
            var tm = BootStrapper.Resolve<TaskManager>();
            // The status text starts at 0/16, which matches the sixteen packets queued below, and
            // is set before any packet is queued.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/16)";

            var sc = SetSingleOverChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(sc);

            var scl = SetSingleOverDisChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(scl);

            var stc = SetTotalOverChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(stc);

            var stcl = SetTotalOverDisChargeParameters(BmsInstance);
            tm.Transfer_Enqueue(stcl);

            var scc = SetChargeOverCurrentParameters(BmsInstance);
            tm.Transfer_Enqueue(scc);

            var sc1c = SetDisChargeOverCurrent1Parameters(BmsInstance);
            tm.Transfer_Enqueue(sc1c);

            var sc2c = SetDisChargeOverCurrent2Parameters(BmsInstance);
            tm.Transfer_Enqueue(sc2c);

            var sfpabp = SetFullParametersAndBatteryAlarm(BmsInstance);
            tm.Transfer_Enqueue(sfpabp);

            var sbht = SetBatteryHighTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sbht);

            var sblt = SetBatteryLowTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sblt);

            var scsd = SetShortCircuitDelayParameters(BmsInstance);
            tm.Transfer_Enqueue(scsd);
            var stsd = SetEqualizationParameters(BmsInstance);
            tm.Transfer_Enqueue(stsd);
            var sbsh = SetSingleHibernateParameter(BmsInstance);
            tm.Transfer_Enqueue(sbsh);
            var sm = SetMOSFETHighTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sm);
            var sddtr = SetAmbientTemperatureParameters(BmsInstance);
            tm.Transfer_Enqueue(sddtr);
            // The 0xE8 packet built by SetMileage is queued last, after the fifteen threshold
            // writes.
            var tfm = SetMileage(BmsInstance);
            tm.Transfer_Enqueue(tfm);
        }

        /// <summary>
        /// Read requests carry only the address, not values. The total over-discharge read is
        /// queued before the total over-charge read, the reverse of the write order above.
        /// </summary>
        public override void GetParamSetting()
        {
            var tm = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/16)";

            var scom = ReadSingleOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(scom);

            var scdm = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(scdm);

            var scodm = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(scodm);

            var scom1 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(scom1);

            var cocp = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(cocp);

            var disocp1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(disocp1);

            var disocp2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(disocp2);

            var fbap = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            tm.Transfer_Enqueue(fbap);

            var bht = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(bht);

            var blt = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(blt);

            var scsd = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(scsd);
            var gdsd = GetEqualizationParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(gdsd);
            var gsh = ReadSingleHibernateParameter(BmsInstance.Adr);
            tm.Transfer_Enqueue(gsh);
            var gmt = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(gmt);
            var gat = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            tm.Transfer_Enqueue(gat);
            // The 0xE9 request has an empty payload and is the sixteenth entry, which completes
            // the count shown in the status text.
            var cmd = GetSpecialPara(BmsInstance.Adr); //0xE9
            tm.Transfer_Enqueue(cmd);
        }

        /// <summary>
        /// Sends command 0x00 with an empty payload to the given address.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var sp = new SendPack();
            byte cmd = 0x00;
            byte[] package = GenCommand(new byte[] { }, adr, cmd);
            sp.Command = package;
            sp.Cmd = cmd;
            return sp;
        }

        /// <summary>
        /// The language, protocol type and start/end range are not used. The packet is the same
        /// bare 0x00 request that GetProtocolSerials builds.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            var sp = new SendPack();
            byte cmd = 0x00;
            byte[] package = GenCommand(new byte[] { }, adr, cmd);
            sp.Command = package;
            sp.Cmd = cmd;
            return sp;
        }

        /// <summary>
        /// A request with no payload. The command byte 0xE9 is also stored in SendPack.Cmd, so it
        /// travels alongside the framed bytes.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr)
        {
            var sp = new SendPack();
            byte cmd = 0xE9;
            byte[] package = GenCommand(new byte[] { }, adr, cmd);
            sp.Command = package;
            sp.Cmd = cmd;
            return sp;
        }

        /// <summary>
        /// The 30-byte payload holds fifteen 16-bit values, high byte first. Each value is parsed
        /// from text with double.Parse, which throws on text that is not a number. The scaled value
        /// is truncated by the int cast, and the byte casts keep only its low 16 bits.
        /// </summary>
        public override SendPack SetMileage(BMS Instance)
        {
            var sp = new SendPack();

            byte cmd = 0xE8;

            var data = new byte[30];
            // Bytes 0–7 hold four FormCfg1 recovery values, taken in index order 0, 2, 1, 3 and
            // scaled by 1000. For example, "3.45" becomes 3450 = 0x0D7A, so data[0] = 0x0D and
            // data[1] = 0x7A.
            data[0] = (byte)((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) *  1000) >> 8);
            data[1] = (byte)((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000));
            data[2] = (byte)((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000) >> 8);
            data[3] = (byte)((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000));
            data[4] = (byte)((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000) >> 8);
            data[5] = (byte)((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000));
            data[6] = (byte)((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000) >> 8);
            data[7] = (byte)((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000));
            // Bytes 8–11 hold BmsCfgs NewValue entries with no scaling. A fractional part is
            // dropped by the int cast, so "12.9" becomes 12.
            data[8] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue) >> 8);
            data[9] = (byte)(int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue);
            data[10] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue) >> 8);
            data[11] = (byte)(int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue);
            // Bytes 12–25 hold seven FormCfg2 values, taken in index order 4, 0, 2, 1, 3, 5, 6.
            // Each is offset by 273 and then scaled by 10. For example, "45" becomes (45 + 273) ×
            // 10 = 3180 = 0x0C6C.
            data[12] = (byte)((int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10) >> 8);
            data[13] = (byte)(int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10);
            data[14] = (byte)((int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10) >> 8);
            data[15] = (byte)(int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10);
            data[16] = (byte)((int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10) >> 8);
            data[17] = (byte)(int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10);
            data[18] = (byte)((int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10) >> 8);
            data[19] = (byte)(int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10);
            data[20] = (byte)((int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10) >> 8);
            data[21] = (byte)(int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10);
            data[22] = (byte)((int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10) >> 8);
            data[23] = (byte)(int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10);
            data[24] = (byte)((int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10) >> 8);
            data[25] = (byte)(int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10);
            // Bytes 26–29 hold the first two entries of BmsCfgs[4], unscaled in the same way as
            // bytes 8–11.
            data[26] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue) >> 8);
            data[27] = (byte)(int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue);
            data[28] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue) >> 8);
            data[29] = (byte)(int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue);
            // The address comes from the BMS instance passed in, not from BmsInstance, so a packet
            // can be built for any instance.
            byte[] package = GenCommand(data, Instance.Adr, cmd);
            sp.Command = package;
            sp.Cmd = cmd;
            return sp;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // This protocol builds no packet for this request and returns null in its place.
            return null;
        }
    }
}
