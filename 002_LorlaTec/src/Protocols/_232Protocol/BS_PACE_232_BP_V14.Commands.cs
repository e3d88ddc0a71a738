/*
 * Builds outgoing command packs for a battery management unit over RS-232. SetParamSetting and
 * GetParamSetting each resolve the TaskManager, set BmsInstance.ReadStatu to a localized progress
 * text starting at (0/15), and hand fifteen write or read packs to Transfer_Enqueue in a fixed
 * order. The single-pack builders wrap a payload, a device address and a command byte with
 * GenCommand. Three properties proxy anti-theft settings stored in GlobalMaster system config, and
 * C_0xFFH reads the threshold from one of them when building an 0xFF sub-command.
 */
using System.Linq;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Abstract;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V14 : RS232Protocal
    {
        public override void SetParamSetting()
        {
            // Every pack below goes through this one TaskManager, so the order of the
            // Transfer_Enqueue calls sets the order in which the packs are handed over.
            TaskManager tmanager = BootStrapper.Resolve<TaskManager>();
            // The 15 in the status text matches the fifteen packs enqueued below, so adding or
            // removing a parameter group also means changing this count.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Write builders take the whole BmsInstance so they can read the values to send, while
            // the read builders in GetParamSetting need only the address.
            var singleOverCharge = SetSingleOverChargeParameters(BmsInstance);
            tmanager.Transfer_Enqueue(singleOverCharge);
            var singleOverDisCharge = SetSingleOverDisChargeParameters(BmsInstance);
            tmanager.Transfer_Enqueue(singleOverDisCharge);
            var totalOverCharge = SetTotalOverChargeParameters(BmsInstance);
            tmanager.Transfer_Enqueue(totalOverCharge);
            var totalOverDisCharge = SetTotalOverDisChargeParameters(BmsInstance);
            tmanager.Transfer_Enqueue(totalOverDisCharge);
            var chargeOverCurrent = SetChargeOverCurrentParameters(BmsInstance);
            tmanager.Transfer_Enqueue(chargeOverCurrent);
            var disChargeOverCurrent1 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            tmanager.Transfer_Enqueue(disChargeOverCurrent1);
            var disChargeOverCurrent2 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            tmanager.Transfer_Enqueue(disChargeOverCurrent2);
            var fullAndBatteryAlarm = SetFullParametersAndBatteryAlarm(BmsInstance);
            tmanager.Transfer_Enqueue(fullAndBatteryAlarm);
            var batteryHighTemperature = SetBatteryHighTemperatureParameters(BmsInstance);
            tmanager.Transfer_Enqueue(batteryHighTemperature);
            var batteryLowTemperature = SetBatteryLowTemperatureParameters(BmsInstance);
            tmanager.Transfer_Enqueue(batteryLowTemperature);
            var shortCircuitDelay = SetShortCircuitDelayParameters(BmsInstance);
            tmanager.Transfer_Enqueue(shortCircuitDelay);
            var equalization = SetEqualizationParameters(BmsInstance);
            tmanager.Transfer_Enqueue(equalization);
            var singleHibernate = SetSingleHibernateParameter(BmsInstance);
            tmanager.Transfer_Enqueue(singleHibernate);
            var mosfetHighTemperature = SetMOSFETHighTemperatureParameters(BmsInstance);
            tmanager.Transfer_Enqueue(mosfetHighTemperature);
            var ambientTemperature = SetAmbientTemperatureParameters(BmsInstance);
            tmanager.Transfer_Enqueue(ambientTemperature);
        }

        public override void GetParamSetting()
        {
           TaskManager tmanager = BootStrapper.Resolve<TaskManager>();
            // Uses the same (0/15) progress text as the write path, but with the "Reading"
            // resource.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            var singleOverCharge = ReadSingleOverChargeParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(singleOverCharge);
            var singleOverDisCharge = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(singleOverDisCharge);
            // Unlike SetParamSetting, total over-discharge is queued before total over-charge
            // here, so the two paths do not issue these packs in the same order.
            var totalOverDisCharge = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(totalOverDisCharge);
            var totalOverCharge = ReadTotalOverChargeParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(totalOverCharge);
            var chargeOverCurrent = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(chargeOverCurrent);
            var disChargeOverCurrent1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(disChargeOverCurrent1);
            var disChargeOverCurrent2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(disChargeOverCurrent2);
            var fullAndBatteryAlarm = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(fullAndBatteryAlarm);
            var batteryHighTemperature = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(batteryHighTemperature);
            var batteryLowTemperature = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(batteryLowTemperature);
            var shortCircuitDelay = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(shortCircuitDelay);
            // The read builder for equalization is named Get rather than Read, and it pairs with
            // SetEqualizationParameters.
            var equalization = GetEqualizationParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(equalization);
            var singleHibernate = ReadSingleHibernateParameter(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(singleHibernate);
            var mosfetHighTemperature = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(mosfetHighTemperature);
            var ambientTemperature = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            tmanager.Transfer_Enqueue(ambientTemperature);
        }

        /// <summary>
        /// Builds a command-0x00 pack with an empty payload for the given address. Only adr varies
        /// the resulting frame.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var sendPack = new SendPack();
            byte cmd = 0x00;
            var data = new byte[0];
            var dataPack = GenCommand(data, adr, cmd);
            sendPack.Command = dataPack;
            // Cmd keeps a copy of the command byte that GenCommand put into the frame.
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// Builds the same empty-payload 0x00 pack as GetProtocolSerials, using only adr. The other
        /// arguments do not affect the frame.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            var sendPack = new SendPack();
            byte cmd = 0x00;
            var data = new byte[0];
            var dataPack = GenCommand(data, adr, cmd);
            sendPack.Command = dataPack;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Returns null instead of a pack, so a caller must check for null before reading
            // Command or Cmd.
            return null;
        }

        /// <summary>
        /// 通讯防盗阀值
        /// </summary>
        public double CommunicationAntiTheftThreshold
        {
            // Each get and set goes through GetSystemConfig, so the value lives in the
            // "CommlockThreshold" config entry and not in this object.
            get => GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue;
            set => GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue = value;
        }

        /// <summary>
        /// 通讯防盗使能状态
        /// </summary>
        public string CommunicationAntiTheftEnableState
        {
            // Stored as a string in SetStrValue of its config entry, not as a number.
            get => GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue;
            set => GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue = value;
        }

        /// <summary>
        /// 通讯防盗保护状态
        /// </summary>
        public string CommunicationAntiTheftProtectedState
        {
            get => GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue;
            set => GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue = value;
        }

        /// <summary>
        /// The dynamic argument is cast to a byte and used as the sub-command, which becomes the
        /// first payload byte. For example, with 0xEE and any threshold, the payload is [0xEE]
        /// followed by the bytes Int2ByteArray produces for CommunicationAntiTheftThreshold.
        /// </summary>
        public override dynamic C_0xFFH(dynamic data)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            var dataread = new byte[1];
            // The cast of the dynamic value is resolved at run time, and the switch then compares
            // it against the sub-command constants.
            var dc = (byte)data;
            switch (dc)
            {
                case 0xEC:
                case 0xED:
                    dataread[0] = (byte)data;
                    // For 0xEC and 0xED, the bytes of RandomChar follow the sub-command byte.
                    dataread = dataread.Concat(RandomChar).ToArray();
                    break;
                case 0xEE:
                    dataread[0] = (byte)data;
                    // The threshold is read from system config when this runs, so the most
                    // recently stored value is the one that gets sent.
                    dataread = dataread.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray();
                    break;
                default:
                    // Any other sub-command is sent as a one-byte payload.
                    dataread[0] = (byte)data;
                    break;
            }
            // The address comes from BmsInstance.Adr, because unlike the other builders this
            // method takes no address parameter.
            var dataPack = GenCommand(dataread, BmsInstance.Adr, cmd);
            sendPack.Command = dataPack;
            sendPack.Cmd = cmd;
            return sendPack;
        }
    }
}
