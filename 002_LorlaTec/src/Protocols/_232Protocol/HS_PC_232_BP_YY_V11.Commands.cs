/*
 * Builds request packets for a battery management unit on a serial link and queues them for
 * transfer. SetParamSetting and GetParamSetting each reset the unit's ReadStatu text to a 0-of-15
 * progress label and then enqueue fifteen packets, in a fixed order, on the TaskManager resolved
 * from BootStrapper. The write packets are built from the whole BmsInstance; the read packets need
 * only its address. Each remaining method builds one SendPack by passing a data area, an address
 * and a command byte to GenCommand, then stores both the framed bytes and the bare command byte on
 * the packet.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS_PC_232_BP_YY_V11 : RS232Protocal
    {
        /// <summary>
        /// Queues one write packet per parameter group. The 15 in the progress text matches the
        /// fifteen packets enqueued below, so change that number whenever a packet is added or
        /// removed.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved on every call rather than held in a field, so each
            // packet goes onto whatever instance the container returns.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Uses the localized "Writing" label, so the user sees a write in progress that starts
            // at 0 of 15.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/" + 15 + ")";                     
            SendPack cmd0x15 = SetSingleOverChargeParameters(BmsInstance);//单体过充参数
            taskManager.Transfer_Enqueue(cmd0x15);                                     
            SendPack cmd0x16 = SetSingleOverDisChargeParameters(BmsInstance);//单体过放参数
            taskManager.Transfer_Enqueue(cmd0x16);                                      
            SendPack cmd0x00 = SetTotalOverChargeParameters(BmsInstance);//总压过充参数
            taskManager.Transfer_Enqueue(cmd0x00);                                   
            SendPack cmd0x01 = SetTotalOverDisChargeParameters(BmsInstance);//总压过放参数
            taskManager.Transfer_Enqueue(cmd0x01);                
            SendPack cmd0x02 = SetChargeOverCurrentParameters(BmsInstance);//充电过流参数
            taskManager.Transfer_Enqueue(cmd0x02);                                 
            SendPack cmd0x03 = SetDisChargeOverCurrent1Parameters(BmsInstance);//放电过流1参数
            taskManager.Transfer_Enqueue(cmd0x03);                
            SendPack cmd0x04 = SetDisChargeOverCurrent2Parameters(BmsInstance);//放电过流2参数
            taskManager.Transfer_Enqueue(cmd0x04);               
            SendPack cmd0x05 = SetFullParametersAndBatteryAlarm(BmsInstance);//满电参数、包告警值
            taskManager.Transfer_Enqueue(cmd0x05);                 
            SendPack cmd0x06 = SetBatteryHighTemperatureParameters(BmsInstance);//电池高温
            taskManager.Transfer_Enqueue(cmd0x06);                        
            SendPack cmd0x08 = SetBatteryLowTemperatureParameters(BmsInstance);//电芯低温
            taskManager.Transfer_Enqueue(cmd0x08);               
            SendPack cmd0x09 = SetShortCircuitDelayParameters(BmsInstance);//短路延时
            taskManager.Transfer_Enqueue(cmd0x09);                  
            SendPack cmd0x10 = SetEqualizationParameters(BmsInstance); //均衡参数
            taskManager.Transfer_Enqueue(cmd0x10);  
            SendPack cmd0x11 = SetSingleHibernateParameter(BmsInstance);//休眠参数
            taskManager.Transfer_Enqueue(cmd0x11);
            SendPack cmd1x12 = SetMOSFETHighTemperatureParameters(BmsInstance); //MOS管高温参数
            taskManager.Transfer_Enqueue(cmd1x12);
            SendPack cmd1x13 = SetAmbientTemperatureParameters(BmsInstance); //环境温度
            taskManager.Transfer_Enqueue(cmd1x13);
        }

        /// <summary>
        /// Queues the read requests for the same fifteen parameter groups, passing only
        /// BmsInstance.Adr. Unlike the write order, total over-discharge is queued before total
        /// over-charge.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Uses the localized "Reading" label, so the progress text starts at 0 of 15 before
            // any reply arrives.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/" + 15 + ")";                 
            SendPack cmd0x15 = ReadSingleOverChargeParameters(BmsInstance.Adr);//单体过充参数
            taskManager.Transfer_Enqueue(cmd0x15);            
            SendPack cmd0x16 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);//单体过放参数
            taskManager.Transfer_Enqueue(cmd0x16);                                                            
            SendPack cmd0x01 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);//总压过放参数
            taskManager.Transfer_Enqueue(cmd0x01);
            SendPack cmd0x00 = ReadTotalOverChargeParameters(BmsInstance.Adr);//总压过充参数
            taskManager.Transfer_Enqueue(cmd0x00);    
            SendPack cmd0x02 = ReadChargeOverCurrentParameters(BmsInstance.Adr);//充电过流参数
            taskManager.Transfer_Enqueue(cmd0x02);                             
            SendPack cmd0x03 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);//放电过流1参数
            taskManager.Transfer_Enqueue(cmd0x03);                                                           
            SendPack cmd0x04 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);//放电过流2参数
            taskManager.Transfer_Enqueue(cmd0x04);                             
            SendPack cmd0x05 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);//满电参数、包告警值
            taskManager.Transfer_Enqueue(cmd0x05);                         
            SendPack cmd0x06 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);//电池高温
            taskManager.Transfer_Enqueue(cmd0x06);                           
            SendPack cmd0x08 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);//电芯低温
            taskManager.Transfer_Enqueue(cmd0x08);                           
            SendPack cmd0x09 = ReadShortCircuitDelayParameters(BmsInstance.Adr);//短路延时
            taskManager.Transfer_Enqueue(cmd0x09);
            SendPack cmd0x10 = GetEqualizationParameters(BmsInstance.Adr); //均衡参数
            taskManager.Transfer_Enqueue(cmd0x10);
            SendPack cmd0x11 = ReadSingleHibernateParameter(BmsInstance.Adr);//休眠参数
            taskManager.Transfer_Enqueue(cmd0x11);
            SendPack cmd1x12 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr); //MOS管高温参数
            taskManager.Transfer_Enqueue(cmd1x12);
            SendPack cmd1x13 = ReadAmbientTemperatureParameters(BmsInstance.Adr); //环境温度
            taskManager.Transfer_Enqueue(cmd1x13);
        }

        /// <summary>
        /// Builds a request with command byte 0x00 and no data, addressed to adr.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack cmd0x00 = new SendPack();
            byte Cmd = 0x00;
            // An empty byte array gives GenCommand a frame with no data area, so the request
            // carries only the address and the command byte.
            byte[] command = GenCommand(new byte[0], adr, Cmd);
            cmd0x00.Command = command;
            cmd0x00.Cmd = Cmd;
            return cmd0x00;
        }

        /// <summary>
        /// Returns the same empty-data 0x00 request as GetProtocolSerials, built from adr alone.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack cmd0x00 = new SendPack();
            byte Cmd = 0x00;
            byte[] command = GenCommand(new byte[0], adr, Cmd);
            cmd0x00.Command = command;
            cmd0x00.Cmd = Cmd;
            return cmd0x00;
        }

        /// <summary>
        /// Builds the empty-data 0x64 read request; the matching write below uses 0x65.
        /// </summary>
        public override SendPack GetSoldershtsStatus(byte adr)
        {
            SendPack cmd0x64 = new SendPack();
            byte Cmd = 0x64;
            byte[] command = GenCommand(new byte[0], adr, Cmd);
            cmd0x64.Command = command;
            cmd0x64.Cmd = Cmd;
            return cmd0x64;
        }

        /// <summary>
        /// Sends a one-byte data area that holds 1 when the first config of SystemCfgs group 8 has
        /// BValue true, and 0 otherwise.
        /// </summary>
        public override SendPack SetSoldershtsStatus(BMS Instance)//焊点检测开关
        {
            SendPack cmd0x65 = new SendPack();
            byte Cmd = 0x65;
            byte[] dataArea = new byte[1];
            // Indexes 8 and 0 are fixed positions, so SystemCfgs must have at least nine groups
            // and group 8 must have at least one config, or the indexing throws.
            dataArea[0] = (byte)((Instance.SystemCfgs[8].Configs[0].BValue ? 1 : 0));
            byte[] command = GenCommand(dataArea, Instance.Adr, Cmd);
            cmd0x65.Command = command;
            cmd0x65.Cmd = Cmd;
            return cmd0x65;
        }

        /// <summary>
        /// Builds the empty-data 0x62 read request that pairs with the 0x63 write built by
        /// SetCalibrationParameters.
        /// </summary>
        public override SendPack GetCalibrationParameters(byte adr)
        {
            SendPack cmd0x62 = new SendPack();
            byte Cmd = 0x62;
            byte[] command = GenCommand(new byte[0], adr, Cmd);
            cmd0x62.Command = command;
            cmd0x62.Cmd = Cmd;
            return cmd0x62;
        }

        /// <summary>
        /// Packs five configs from SystemCfgs group 9 into seven bytes. Configs 0 and 3 take two
        /// bytes each, high byte first; configs 1, 2 and 4 take one byte each.
        /// </summary>
        public override SendPack SetCalibrationParameters(BMS Instance)
        {
            SendPack cmd0x63 = new SendPack();
            byte Cmd = 0x63;
            byte[] dataArea = new byte[7];
            // Shifting the int right by 8 and casting to byte keeps bits 8 to 15. For example,
            // 1234 (0x04D2) gives 0x04 here and 0xD2 on the next line.
            dataArea[0] = (byte)((int)Instance.SystemCfgs[9].Configs[0].SetValue >> 8);
            dataArea[1] = (byte)(int)Instance.SystemCfgs[9].Configs[0].SetValue;
            // This single-byte field holds only 0 to 255, so larger settings cannot be sent in it.
            dataArea[2] = (byte)Instance.SystemCfgs[9].Configs[1].SetValue;
            dataArea[3] = (byte)Instance.SystemCfgs[9].Configs[2].SetValue;
            dataArea[4] = (byte)((int)Instance.SystemCfgs[9].Configs[3].SetValue >> 8);
            dataArea[5] = (byte)(int)Instance.SystemCfgs[9].Configs[3].SetValue;
            dataArea[6] = (byte)Instance.SystemCfgs[9].Configs[4].SetValue;
            byte[] command = GenCommand(dataArea, Instance.Adr, Cmd);
            cmd0x63.Command = command;
            cmd0x63.Cmd = Cmd;
            return cmd0x63;
        }

        /// <summary>
        /// Builds no packet for this protocol and returns null instead of a SendPack.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;  
        }
    }
}
