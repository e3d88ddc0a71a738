/*
 * Builds and queues the serial request frames for one BMS protocol variant: bulk writing and
 * reading of the fifteen protection-parameter groups, plus single queries for the protocol
 * identity and the PACE software version. Each request is a SendPack whose frame comes from
 * GenCommand, given a payload, the device address and a command byte. The setter and getter
 * methods hand their packets straight to the TaskManager resolved from BootStrapper, in call
 * order. Writes take their values from BmsInstance, while reads need only its Adr. The query
 * methods return their packet to the caller instead of enqueuing it.
 */
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using log4net;
using System.Windows.Threading;
using LorlaTec.Abstract;
using LorlaTec.Service;
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_PC_V10 : RS232Protocal
    {
        /// <summary>
        /// Command codes of the frames below; AnalyseData reads their replies under case 0x00 (protocol
        /// name) and case 0xC6 (PACE software version).
        /// </summary>
        public enum PACKET_TYPE : byte
        {
            PROTOCOL_NO = 0x00,
            PACE_SOFTWARE_VERSION_INFORMATION = 0xC6,
        }

        #region 设置参数
        /// <summary>
        /// 设置参数 
        /// </summary>  
        public override void SetParamSetting()
        {

            // The queue is resolved on each call, and every packet below is enqueued right after
            // it is built, so the queue order follows the order of these steps.
            var taskManager = BootStrapper.Resolve<TaskManager>();

            // The status shows a progress counter starting at 0 out of 15, matching the fifteen
            // write packets enqueued below.
            this.BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(0/15)";
            // Every Set builder reads its values from the same BmsInstance, so edits to that
            // instance should be complete before this method runs.
            var writepack = SetSingleOverChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack);
            
            var writepack2 = SetSingleOverDisChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack2);
            
            var writepack3 = SetTotalOverChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack3);
            
            var writepack4 = SetTotalOverDisChargeParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack4);
            
            var writepack5 = SetChargeOverCurrentParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack5);
            
            var writepack6 = SetDisChargeOverCurrent1Parameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack6);
            
            var writepack7 = SetDisChargeOverCurrent2Parameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack7);
            
            var writepack8 = SetFullParametersAndBatteryAlarm(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack8);
            
            var writepack9 = SetBatteryHighTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack9);
            
            var writepack10 = SetBatteryLowTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack10);
            
            var writepack11 = SetShortCircuitDelayParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack11);
            
            var writepack12 = SetEqualizationParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack12);
            
            var writepack13 = SetSingleHibernateParameter(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack13);
            
            var writepack14 = SetMOSFETHighTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack14);

            // Despite the name writepack21, this is the fifteenth packet, which completes the
            // count shown in the status.
            var writepack21 = SetAmbientTemperatureParameters(this.BmsInstance);
            taskManager.Transfer_Enqueue(writepack21);
        }

        #endregion 设置参数

        #region 读取参数
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();

            // The read path uses the same counter starting at 0 out of 15, under the Reading
            // label; fifteen read packets follow.
            this.BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(0/15)";
            var readpack = ReadSingleOverChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack);
            
            var readpack2 = ReadSingleOverDisChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack2);
            
            // The reading order differs from the writing order here: total over-discharge is
            // requested before total over-charge, whereas SetParamSetting writes over-charge
            // first.
            var readpack3 = ReadTotalOverDisChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack3);
            
            var readpack4 = ReadTotalOverChargeParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack4);
            
            var readpack5 = ReadChargeOverCurrentParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack5);
            
            var readpack6 = ReadDisChargeOverCurrent1Parameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack6);
            
            var readpack7 = ReadDisChargeOverCurrent2Parameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack7);
            
            var readpack8 = ReadFullParametersAndBatteryAlarm(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack8);
            
            var readpack9 = ReadBatteryHighTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack9);
            
            var readpack10 = ReadBatteryLowTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack10);
            
            var readpack11 = ReadShortCircuitDelayParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack11);
            
            // Equalization is fetched through a method named Get rather than Read, but it is still
            // built from the address alone and enqueued like the other groups.
            var readpack12 = GetEqualizationParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack12);
            
            var readpack13 = ReadSingleHibernateParameter(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack13);
            
            var readpack14 = ReadMOSFETHighTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack14);
            
            var readpack15 = ReadAmbientTemperatureParameters(this.BmsInstance.Adr);
            taskManager.Transfer_Enqueue(readpack15);
        }
        #endregion 读取参数
        #region 读序列号
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendpack = new SendPack();
            byte cmd = (byte)PACKET_TYPE.PROTOCOL_NO;
            // An empty payload means the frame carries only the address and command 0x00, and
            // GetProtocolNames below builds a byte-identical frame.
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendpack.Command = command;
            sendpack.Cmd = cmd;
            return sendpack;

        }
        #endregion

        #region 读命名
        public override SendPack GetProtocolNames(Model.Setting.LanguageTypeEnum language
            , Model.Setting.ProtocolTypeEnum protocolType
            , byte adr
            , int start
            , int end)
        {
            SendPack sendpack = new SendPack();
            // This uses the same 0x00 command as GetProtocolSerials, so the two requests cannot be
            // told apart by the command byte of their reply.
            byte cmd = (byte)PACKET_TYPE.PROTOCOL_NO;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendpack.Command = command;
            sendpack.Cmd = cmd;
            return sendpack;
        }

        #endregion 读命名

        #region CAN协议
        /// <summary>
        /// Builds a query with an empty payload and command 0xC6; the caller decides when and how
        /// to send it.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = (byte)PACKET_TYPE.PACE_SOFTWARE_VERSION_INFORMATION;
            byte[] command = GenCommand(new byte[0], adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            // Only this request sets IsPolling; the serial and name queries above leave it unset.
            sendPack.IsPolling = true;
            return sendPack;
        }
        #endregion CAN协议
    }
}
