/*
 * Builds RS232 request frames for a 16-string battery management unit and queues them for
 * transfer. SetParamSetting queues fifteen write packs built from the settings held in
 * BmsInstance. GetParamSetting queues fifteen read packs that need only the unit address. Each
 * pack is enqueued right after it is built, so the queue follows the order written here. The
 * serial, name and version queries each return one frame from GenCommand with an empty payload,
 * and leave sending to the caller.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using System.Windows;
using LorlaTec.Service;
using LorlaTec.Model;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using UnitsNet;
using UnitsNet.Units;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 16串RS232通讯协议
    /// </summary>
    public partial class PACE_RS232_TY16S_40373 : RS232Protocal
    {

        /// <summary>
        /// 参数设置
        /// </summary>
        public override void SetParamSetting()
        {
            // The task manager is resolved from the container on each call, and every write pack
            // below goes into its transfer queue.
            TaskManager taskLauncher = BootStrapper.Resolve<TaskManager>();

            // The status text starts at 0 of 15, which matches the fifteen packs enqueued in this
            // method.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            // Each Set builder takes its values from BmsInstance, so the instance must already
            // hold the edited settings before this method runs.
            SendPack sendPack = SetSingleOverChargeParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack);
            SendPack sendPack1 = SetSingleOverDisChargeParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack1);
            SendPack sendPack2 = SetTotalOverChargeParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack2);
            SendPack sendPack3 = SetTotalOverDisChargeParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack3);
            SendPack sendPack4 = SetChargeOverCurrentParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack4);
            SendPack sendPack5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack5);
            SendPack sendPack6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack6);
            SendPack sendPack7 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack7);
            SendPack sendPack8 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack8);
            SendPack sendPack9 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack9);
            SendPack sendPack10 = SetShortCircuitDelayParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack10);
            SendPack sendPack11 = SetEqualizationParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack11);
            SendPack sendPack12 = SetSingleHibernateParameter(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack12);
            SendPack sendPack13 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack13);
            SendPack sendPack14 = SetAmbientTemperatureParameters(BmsInstance);
            taskLauncher.Transfer_Enqueue(sendPack14);
        }


        /// <summary>
        /// 参数读取
        /// </summary>
        public override void GetParamSetting()
        {
            // Resolved the same way as in SetParamSetting, so reads and writes share the same
            // transfer queue.
            TaskManager taskLauncher = BootStrapper.Resolve<TaskManager>();

            // The counter starts at 0 of 15, matching the fifteen read packs queued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            // Read requests carry only the address. Values come back in the responses, not from
            // BmsInstance.
            SendPack sendPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack);
            SendPack sendPack1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack1);
            // Total over-discharge is queued before total over-charge here, which is the reverse
            // of the write order in SetParamSetting.
            SendPack sendPack2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack2);
            SendPack sendPack3 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack3);
            SendPack sendPack4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack4);
            SendPack sendPack5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack5);
            SendPack sendPack6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack6);
            SendPack sendPack7 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack7);
            SendPack sendPack8 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack8);
            SendPack sendPack9 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack9);
            SendPack sendPack10 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack10);
            // The equalization read uses a Get-prefixed builder, but it is enqueued in sequence
            // like the other reads.
            SendPack sendPack11 = GetEqualizationParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack11);
            SendPack sendPack12 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack12);
            SendPack sendPack13 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack13);
            SendPack sendPack14 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskLauncher.Transfer_Enqueue(sendPack14);
        }

        /// <summary>
        /// 获取BMS序列号
        /// </summary>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendPack = new SendPack();

            // The serial-number request uses command code 0x00 and sends no payload bytes.
            byte cmd = 0x00;
            // GenCommand receives the empty payload, the unit address and the command code, and
            // its returned bytes become the frame to send.
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        /// <summary>
        /// 获取名称
        /// </summary> 
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendPack = new SendPack();

            // The language, protocolType, start and end arguments are not used. The frame is built
            // exactly as in GetProtocolSerials, with command 0x00 and an empty payload.
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            // Cmd keeps the command code next to the raw frame bytes so the pack carries both.
            sendPack.Cmd = cmd;
            return sendPack;
        }


        #region BMS新增加指令
        /// <summary>
        /// 获取BMS程序版本信息
        /// </summary>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack sendPack = new SendPack();

            // The software version query uses command code 0xC6 with an empty payload.
            byte cmd = 0xC6;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            // This is the only pack in this file marked IsPolling. The serial and name packs leave
            // the flag at its default value.
            sendPack.IsPolling = true;
            return sendPack;
        }
        #endregion


    }
}
