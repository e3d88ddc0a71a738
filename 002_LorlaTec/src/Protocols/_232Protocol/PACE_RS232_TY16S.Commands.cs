/*
 * Builds the request packets this RS232 protocol sends to a battery management unit and queues the
 * batches of parameter writes and reads. SetParamSetting and GetParamSetting each resolve the
 * TaskManager and enqueue fifteen packets in a fixed order, showing a "(0/15)" status on the
 * shared BmsInstance first. Writes are built from the whole BmsInstance, while reads need only its
 * address. The remaining methods return a single packet for the caller to send. Each frame comes
 * from GenCommand, given a payload, the device address and a command code.
 */
using Microsoft.CSharp.RuntimeBinder;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Runtime.CompilerServices;

namespace LorlaTec.Protocols._232Protocol
{
  public partial class PACE_RS232_TY16S : RS232Protocal
  {
    /// <summary>
    /// Builds each write packet from the current values in BmsInstance and enqueues it at once, so
    /// the queue holds the fifteen packets in the order written here.
    /// </summary>
    public override void SetParamSetting()
    {
      TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
      // The status counter starts at 0 of the 15 packets queued below; this method does not
      // advance it.
      BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
      // Each Set method receives the whole BmsInstance rather than just its address, because the
      // values to write come from that instance.
      SendPack sendPack1 = SetSingleOverChargeParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack1);
      SendPack sendPack2 = SetSingleOverDisChargeParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack2);
      SendPack sendPack3 = SetTotalOverChargeParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack3);
      SendPack sendPack4 = SetTotalOverDisChargeParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack4);
      SendPack sendPack5 = SetChargeOverCurrentParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack5);
      SendPack sendPack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack6);
      SendPack sendPack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack7);
      SendPack sendPack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack8);
      SendPack sendPack9 = SetBatteryHighTemperatureParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack9);
      SendPack sendPack10 = SetBatteryLowTemperatureParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack10);
      SendPack sendPack11 = SetShortCircuitDelayParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack11);
      SendPack sendPack12 = SetEqualizationParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack12);
      SendPack sendPack13 = SetSingleHibernateParameter(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack13);
      SendPack sendPack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack14);
      SendPack sendPack15 = SetAmbientTemperatureParameters(BmsInstance);
      taskManager.Transfer_Enqueue(sendPack15);
    }

    /// <summary>
    /// Mirrors SetParamSetting with fifteen read packets addressed by BmsInstance.Adr only.
    /// </summary>
    public override void GetParamSetting()
    {
      TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
      BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
      SendPack sendPack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack1);
      SendPack sendPack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack2);
      // Total over-discharge is queued before total over-charge here, the reverse of the write
      // order, so positions 3 and 4 of the two batches do not hold the same parameter group.
      SendPack sendPack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack3);
      SendPack sendPack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack4);
      SendPack sendPack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack5);
      SendPack sendPack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack6);
      SendPack sendPack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack7);
      SendPack sendPack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack8);
      SendPack sendPack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack9);
      SendPack sendPack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack10);
      SendPack sendPack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack11);
      SendPack sendPack12 = GetEqualizationParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack12);
      SendPack sendPack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack13);
      SendPack sendPack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack14);
      SendPack sendPack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
      taskManager.Transfer_Enqueue(sendPack15);
    }

    /// <summary>
    /// Sends an empty payload with command code 0, so for a given adr this yields the same frame as
    /// GetProtocolNames.
    /// </summary>
    public override SendPack GetProtocolSerials(byte adr)
    {
      SendPack sendPack = new SendPack();
      byte[] cmd = new byte[0];
      byte num = 0;
      byte[] data = this.GenCommand(cmd, adr, num);
      sendPack.Command = data;
      sendPack.Cmd = num;
      return sendPack;
    }

    /// <summary>
    /// Only adr affects the result: language, protocolType, start and end are ignored, and the
    /// packet matches GetProtocolSerials.
    /// </summary>
    public override SendPack GetProtocolNames(
      LanguageTypeEnum language,
      ProtocolTypeEnum protocolType,
      byte adr,
      int start,
      int end)
    {
      SendPack sendPack = new SendPack();
      byte[] cmd = new byte[0];
      byte num = 0;
      byte[] data = this.GenCommand(cmd, adr, num);
      sendPack.Command = data;
      sendPack.Cmd = num;
      return sendPack;
    }

    /// <summary>
    /// Uses command code 198 with an empty payload, and Cmd records the same code.
    /// </summary>
    public override SendPack GetPaceSoftwareVersionInformation(byte adr)
    {
      SendPack sendPack = new SendPack();
      byte num1 = 198;
      byte[] data = this.GenCommand(new byte[0], adr, num1);
      sendPack.Command = data;
      sendPack.Cmd = num1;
      // This is the only packet in this file whose IsPolling flag is set.
      sendPack.IsPolling = true;
      return sendPack;
    }
  }
}
