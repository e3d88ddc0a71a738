/*
 * Builds request packets for a battery management system on the serial link, and queues them on
 * the shared TaskManager for full parameter reads and writes. Each builder picks a command byte
 * and lays out a payload (empty for plain queries). It hands payload, device address and command
 * to GenCommand, then wraps the framed bytes in a SendPack with Cmd stored beside them.
 * SetParamSetting and GetParamSetting set a "0 of 15" progress text and enqueue fifteen packs in a
 * fixed order.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class OT008_LS_UART_HS001_V10 : RS232Protocal
	{
		/// <summary>
		/// Builds every write pack from the current BmsInstance values and enqueues them one after
		/// another. The fifteen Transfer_Enqueue calls match the 15 in the status text, so adding
		/// or removing a step means changing that total too.
		/// </summary>
		public override void SetParamSetting()
		{
			TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
			SendPack setSingleOverChargeParameters = this.SetSingleOverChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setSingleOverChargeParameters);
			SendPack setSingleOverDisChargeParameters = this.SetSingleOverDisChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setSingleOverDisChargeParameters);
			SendPack setTotalOverChargeParameters = this.SetTotalOverChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setTotalOverChargeParameters);
			SendPack setTotalOverDisChargeParameters = this.SetTotalOverDisChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setTotalOverDisChargeParameters);
			SendPack setChargeOverCurrentParameters = this.SetChargeOverCurrentParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setChargeOverCurrentParameters);
			SendPack setDisChargeOverCurrent1Parameters = this.SetDisChargeOverCurrent1Parameters(BmsInstance);
			taskManager.Transfer_Enqueue(setDisChargeOverCurrent1Parameters);
			SendPack setDisChargeOverCurrent2Parameters = this.SetDisChargeOverCurrent2Parameters(BmsInstance);
			taskManager.Transfer_Enqueue(setDisChargeOverCurrent2Parameters);
			SendPack setFullParametersAndBatteryAlarm = this.SetFullParametersAndBatteryAlarm(BmsInstance);
			taskManager.Transfer_Enqueue(setFullParametersAndBatteryAlarm);
			SendPack setBatteryHighTemperatureParameters = this.SetBatteryHighTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setBatteryHighTemperatureParameters);
			SendPack setBatteryLowTemperatureParameters = this.SetBatteryLowTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setBatteryLowTemperatureParameters);
			SendPack setShortCircuitDelayParameters = this.SetShortCircuitDelayParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setShortCircuitDelayParameters);
			SendPack setEqualizationParameters = this.SetEqualizationParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setEqualizationParameters);
			SendPack setSingleHibernateParameter = this.SetSingleHibernateParameter(BmsInstance);
			taskManager.Transfer_Enqueue(setSingleHibernateParameter);
			SendPack setMOSFETHighTemperatureParameters = this.SetMOSFETHighTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setMOSFETHighTemperatureParameters);
			SendPack setAmbientTemperatureParameters = this.SetAmbientTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(setAmbientTemperatureParameters);
		}
		/// <summary>
		/// Read builders take only the device address, not the BMS state, and are queued in the
		/// same fixed-order way as the writes.
		/// </summary>
		public override void GetParamSetting()
		{
			TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
			SendPack readSingleOverChargeParameters = this.ReadSingleOverChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readSingleOverChargeParameters);
			SendPack readSingleOverDisChargeParameters = this.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readSingleOverDisChargeParameters);
			// Unlike the write sequence, total over-discharge is requested here before total
			// over-charge.
			SendPack readTotalOverDisChargeParameters = this.ReadTotalOverDisChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readTotalOverDisChargeParameters);
			SendPack readTotalOverChargeParameters = this.ReadTotalOverChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readTotalOverChargeParameters);
			SendPack readChargeOverCurrentParameters = this.ReadChargeOverCurrentParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readChargeOverCurrentParameters);
			SendPack readDisChargeOverCurrent1Parameters = this.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readDisChargeOverCurrent1Parameters);
			SendPack readDisChargeOverCurrent2Parameters = this.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readDisChargeOverCurrent2Parameters);
			SendPack readFullParametersAndBatteryAlarm = this.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readFullParametersAndBatteryAlarm);
			SendPack readBatteryHighTemperatureParameters = this.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readBatteryHighTemperatureParameters);
			SendPack readBatteryLowTemperatureParameters = this.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readBatteryLowTemperatureParameters);
			SendPack readShortCircuitDelayParameters = this.ReadShortCircuitDelayParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readShortCircuitDelayParameters);
			SendPack getEqualizationParameters = this.GetEqualizationParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(getEqualizationParameters);
			SendPack readSingleHibernateParameter = this.ReadSingleHibernateParameter(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readSingleHibernateParameter);
			SendPack readMOSFETHighTemperatureParameters = this.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readMOSFETHighTemperatureParameters);
			SendPack readAmbientTemperatureParameters = this.ReadAmbientTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(readAmbientTemperatureParameters);
		}
		/// <summary>
		/// Asks for the device's protocol serial list with command 96 and an empty payload.
		/// </summary>
		public override SendPack GetProtocolSerials(byte adr)
		{
			SendPack sendPack = new SendPack();
			byte cmd = 96;
			byte[] command = this.GenCommand(new byte[0], adr, cmd);
			sendPack.Command = command;
			sendPack.Cmd = cmd;
			return sendPack;
		}
		/// <summary>
		/// Builds command 97, which requests names for a slice of the CAN or RS485 protocol list
		/// chosen by start and num. The payload is a language byte (0 for simplified Chinese, 1 for
		/// any other language), a list-type byte, the count taken, then one ProtocolSerial per
		/// item. Any other protocol type, or num of zero or less, returns the bare SendPack with
		/// Command, Cmd and PackCommand left unassigned.
		/// </summary>
		public override global::LorlaTec.Interface.SendPack GetProtocolNames(global::LorlaTec.Model.Setting.LanguageTypeEnum language, global::LorlaTec.Model.Setting.ProtocolTypeEnum protocolType, byte adr, int start, int num)
		{
			SendPack sendPack = new SendPack();
			byte cmd = 97;
			if (protocolType == ProtocolTypeEnum.CAN && num > 0)
			{
				List<ProtocolItem> items = new List<ProtocolItem>();
				// Example: with 4 CAN entries, start 2 and num 5, Skip and Take return the last 2
				// items, so num becomes 2 and data is [lang, 0, 2, serial2, serial3]. A start past
				// the end leaves num at 0 and sends just the three header bytes.
				items = (from c in BmsInstance.CANProtocolList.Skip(start).Take(num)
				select c).ToList<ProtocolItem>();
				num = items.Count;
				byte[] data = new byte[num + 3];
				data[0] = (byte)((language != LanguageTypeEnum.ZH_CN) ? 1 : 0);
				data[1] = 0;
				// The count is written as one byte, so only the low 8 bits of num are carried.
				data[2] = (byte)num;
				// num was cut to the items taken, so this loop stays within items.
				for (int i = 0; i < num; i++)
				{
					data[i + 3] = items[i].ProtocolSerial;
				}
				byte[] command = this.GenCommand(data, adr, cmd);
				sendPack.Command = command;
				sendPack.Cmd = cmd;
				// PackCommand keeps the unframed payload alongside the framed Command.
				sendPack.PackCommand = data;
				return sendPack;
			}
			if (protocolType == ProtocolTypeEnum._485 && num > 0)
			{
				List<ProtocolItem> items485 = new List<ProtocolItem>();
				items485 = (from c in BmsInstance.RS485ProtocolList.Skip(start).Take(num)
				select c).ToList<ProtocolItem>();
				num = items485.Count;
				byte[] data485 = new byte[num + 3];
				data485[0] = (byte)((language != LanguageTypeEnum.ZH_CN) ? 1 : 0);
				// 1 marks the RS485 list; otherwise the layout matches the CAN branch.
				data485[1] = 1;
				data485[2] = (byte)num;
				// The same applies here: num was cut to the items taken.
				for (int j = 0; j < num; j++)
				{
					data485[j + 3] = items485[j].ProtocolSerial;
				}
				byte[] command485 = this.GenCommand(data485, adr, cmd);
				sendPack.Command = command485;
				sendPack.Cmd = cmd;
				sendPack.PackCommand = data485;
				return sendPack;
			}
			return sendPack;
		}
		/// <summary>
		/// Command 198 with an empty payload; this is the only builder in this file that marks its
		/// pack as polling.
		/// </summary>
		public override SendPack GetPaceSoftwareVersionInformation(byte adr)
		{
			SendPack sendPack = new SendPack();
			byte cmd = 198;
			byte[] command = this.GenCommand(new byte[0], adr, cmd);
			sendPack.Command = command;
			sendPack.Cmd = cmd;
			sendPack.IsPolling = true;
			return sendPack;
		}
		/// <summary>
		/// Command 107 queries the zoom coefficient with no payload; command 106 below writes it.
		/// </summary>
		public SendPack GetZoomCoefficient(byte adr)
		{
			SendPack sendPack = new SendPack();
			byte cmd = 107;
			byte[] command = this.GenCommand(new byte[0], adr, cmd);
			sendPack.Command = command;
			sendPack.Cmd = cmd;
			return sendPack;
		}

		public SendPack SetZoomCoefficient(BMS Instance)
		{
			SendPack sendPack = new SendPack();
			byte cmd = 106;
			byte[] data = new byte[2];
			// The value from SystemCfgs[8].Configs[0] is converted to int and sent big-endian in
			// two bytes. For example, 1000 (0x03E8) becomes [0x03, 0xE8], and any bits above the
			// lower 16 are dropped.
			data[0] = ((byte)((int)Instance.SystemCfgs[8].Configs[0].SetValue >> 8));
			data[1] = (byte)((int)Instance.SystemCfgs[8].Configs[0].SetValue);
			byte[] command = this.GenCommand(data, Instance.Adr, cmd);
			sendPack.Command = command;
			sendPack.Cmd = cmd;
			return sendPack;
		}
		/// <summary>
		/// Command 109 queries the fault-detection flag with no payload; command 108 below writes
		/// it.
		/// </summary>
		public SendPack GetFaultDetectionEnabled(byte adr)
		{
			SendPack sendPack = new SendPack();
			byte cmd = 109;
			byte[] command = this.GenCommand(new byte[0], adr, cmd);
			sendPack.Command = command;
			sendPack.Cmd = cmd;
			return sendPack;
		}
		public SendPack SetFaultDetectionEnabled(BMS Instance)
		{
			SendPack sendPack = new SendPack();
			byte cmd = 108;
			byte[] data = new byte[1];
			// The single payload byte is 1 when the flag in BmsInstance's SystemCfgs[8].Configs[1]
			// is true and 0 otherwise, while the address comes from the Instance argument.
			data[0] = (byte)((BmsInstance.SystemCfgs[8].Configs[1].BValue != false) ? 1 : 0);
			byte[] command = this.GenCommand(data, Instance.Adr, cmd);
			sendPack.Command = command;
			sendPack.Cmd = cmd;
			return sendPack;
		}
	}
}
