/*
 * Builds request packets for a battery management system on an RS-232 link and queues the
 * parameter ones for sending. SetParamSetting and GetParamSetting each resolve the shared
 * TaskManager, reset the localized progress text on BmsInstance, then build one SendPack per
 * parameter group and enqueue it in a fixed sequence. The other methods build a single request: an
 * optional payload is framed by GenCommand with a device address and a command byte, and the
 * framed bytes and command byte are stored on the returned SendPack for the caller to send.
 */
using System.Linq;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class YW_PACE_232_BP_V10 : RS232Protocal
    {
        #region ===参数设置===

        /// <summary>
        /// Writes every parameter group from the values held on BmsInstance; packets are only
        /// queued here, so the write happens later, in enqueue order.
        /// </summary>
        public override void SetParamSetting()
        {

            // The TaskManager comes from the BootStrapper container, so every call queues onto the
            // same resolved manager rather than sending directly.
            var taskManager = BootStrapper.Resolve<TaskManager>();

            // The "(0/15)" counter starts at zero and matches the fifteen packets enqueued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each Set builder takes the whole BmsInstance and produces one packet per parameter
            // group; the groups go out one by one instead of in a single packet.
            var pack1 = this.SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack1);

            var pack2 = this.SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack2);
     
            var pack3 = this.SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack3);
     
      
            var pack4 = this.SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack4);
     
            var pack61 = this.SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack61);
     
            var pack62 = this.SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack62);
     
     
            var pack63 = this.SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack63);
     
            var pack7 = this.SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack7);
     
            var pack81 = this.SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack81);
     
            var pack82 = this.SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack82);
     
            var pack9 = this.SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack9);
     
     
            var pack10 = this.SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack10);
     
     
            var pack11 = this.SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack11);
     
            var pack121 = this.SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack121);
     
            var pack122 = this.SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack122);
        }
     

        #endregion


        #region ===回读参数===

        /// <summary>
        /// Queues one read request per parameter group, addressed by BmsInstance.Adr, mirroring the
        /// fifteen groups written by SetParamSetting.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
 
            // Shows "Reading" with a zero-of-fifteen counter, one step per packet enqueued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            var pack1 = this.ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack1);
          
         
            var pack2 = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);
     
      
            // Total over-discharge is read before total over-charge here, the reverse of their
            // order in SetParamSetting.
            var pack3 = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack3);

            var pack4 = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);
     
     
            var pack61 = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack61);
     
            var pack62 = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack62);
     
            var pack63 = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack63);
     
            var pack7 = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);
     
            var pack81 = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack81);
     
            var pack82 = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack82);
     
            var pack9 = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);
     
     
            var pack10 = this.GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack10);
     
     
            var pack11 = this.ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);
     
            var pack121 = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack121);
     
            var pack122 = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack122);
        }

        #endregion

        #region  ===获取协议序列号===

        /// <summary>
        /// Sends command 0x60 with an empty payload, so the frame holds only the address and
        /// command byte.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack pack = new SendPack();

            byte cmd = 0x60;

            var command = GenCommand(new byte[] { }, adr, cmd);

            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        #endregion

        #region  ===获取协议名称===

        /// <summary>
        /// Asks for the names of a slice of the CAN or RS-485 protocol list; other protocol types,
        /// or a num of zero or less, return a SendPack with no Command set.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();

            byte cmd = 0x61;

            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                // Skip and Take clip the slice to the list, e.g. start 10 and num 5 on a 12-entry
                // list give 2 entries, so num becomes 2 and the payload is 5 bytes; a start past
                // the end gives a 3-byte payload with count 0.
                var selectedList = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = selectedList.Count;
                byte[] command = new byte[num + 3];
                // The first payload byte is 0 for ZH_CN and 1 for any other language.
                command[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0 : (byte)1;
                // The second byte selects the list: 0 for CAN here and 1 in the RS-485 branch
                // below.
                command[1] = 0;
                // The count is cast to a byte, so counts above 255 wrap.
                command[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    // selectedList can be shorter than the requested num when start + num runs past
                    // the end of the list; num was trimmed to its count above.
                    command[i + 3] = selectedList[i].ProtocolSerial;
                }

                var command1 = GenCommand(command, adr, cmd);
                pack.Command = command1;
                pack.Cmd = cmd;
                // PackCommand keeps the unframed payload alongside the framed Command.
                pack.PackCommand = command;
                return pack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                var selectedList = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = selectedList.Count;
                byte[] command = new byte[num + 3];
                command[0] = language == LanguageTypeEnum.ZH_CN ? (byte)0 : (byte)1;
                command[1] = 1;
                command[2] = (byte)num;

                for (int i = 0; i < num; i++)
                {
                    command[i + 3] = selectedList[i].ProtocolSerial;
                }

                var command1 = GenCommand(command, adr, cmd);
                pack.Command = command1;
                pack.Cmd = cmd;
                pack.PackCommand = command;
                return pack;
            }

            // Reached for unsupported protocol types or num of zero or less; the pack carries
            // neither Command nor Cmd.
            return pack;
        }
        #endregion

        #region ===获取软件版本信息===
        /// <summary>
        /// Requests software version information with command 0xC6 and an empty payload.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack pack = new SendPack();

            byte cmd = 0xc6;

            var command = GenCommand(new byte[] { }, adr, cmd);

            pack.Command = command;
            pack.Cmd = cmd;

            // Only this request sets IsPolling, marking it apart from the other requests built
            // here.
            pack.IsPolling = true;
            return pack;
        }

        #endregion

    }
}
