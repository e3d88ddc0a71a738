/*
 * Builds the outgoing request packets for this RS232 battery-management protocol. The two
 * parameter methods resolve the shared TaskManager and queue fifteen write or read requests
 * through Transfer_Enqueue, after setting BmsInstance.ReadStatu to a progress text. The remaining
 * methods return a SendPack whose Command comes from GenCommand, built from a payload, the device
 * address and a one-byte command code, with Cmd holding that same code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class TALREBEX_232_BP_V26 : RS232Protocal
	{
		/// <summary>
		/// Each write request is built from the current BmsInstance values and queued in the order
		/// written here; the method itself sends nothing and returns at once.
		/// </summary>
		public override void SetParamSetting()
		{
			TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
			// The progress counter starts at 0 of 15, matching the fifteen requests queued below.
			this.BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
			taskManager.Transfer_Enqueue(base.SetSingleOverChargeParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetSingleOverDisChargeParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetTotalOverChargeParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetTotalOverDisChargeParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetChargeOverCurrentParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetDisChargeOverCurrent1Parameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetDisChargeOverCurrent2Parameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetFullParametersAndBatteryAlarm(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetBatteryHighTemperatureParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetBatteryLowTemperatureParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetShortCircuitDelayParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetEqualizationParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetSingleHibernateParameter(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetMOSFETHighTemperatureParameters(this.BmsInstance));
			taskManager.Transfer_Enqueue(base.SetAmbientTemperatureParameters(this.BmsInstance));
		}

		/// <summary>
		/// Read requests need only the device address, so they take BmsInstance.Adr instead of the
		/// whole instance.
		/// </summary>
		public override void GetParamSetting()
		{
			TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
			// The same 0 of 15 count applies here, matching the fifteen read requests queued
			// below.
			this.BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
			taskManager.Transfer_Enqueue(base.ReadSingleOverChargeParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadSingleOverDisChargeParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadTotalOverDisChargeParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadTotalOverChargeParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadChargeOverCurrentParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadDisChargeOverCurrent1Parameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadDisChargeOverCurrent2Parameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadFullParametersAndBatteryAlarm(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadBatteryHighTemperatureParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadBatteryLowTemperatureParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadShortCircuitDelayParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.GetEqualizationParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadSingleHibernateParameter(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadMOSFETHighTemperatureParameters(this.BmsInstance.Adr));
			taskManager.Transfer_Enqueue(base.ReadAmbientTemperatureParameters(this.BmsInstance.Adr));
		}

		/// <summary>
		/// This request and the special-parameter request below send an empty payload, so the
		/// packet carries only the address and the command code.
		/// </summary>
		public override SendPack GetProtocolSerials(byte adr)
		{
			SendPack sendPack = new SendPack();
			int cmd = 96;
			byte[] packCommand = this.GenCommand(new byte[0], adr, (byte)cmd);
			sendPack.Command = packCommand;
			sendPack.Cmd = (byte)cmd;
			return sendPack;
		}

		/// <summary>
		/// The payload is laid out as a language byte, a list-type byte, a count byte, then one
		/// ProtocolSerial byte per item. For example, start 4 and num 3 on a six-item list gives
		/// num 2 and a five-byte payload.
		/// </summary>
		public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
		{
			SendPack sendPack = new SendPack();
			int cmd = 97;
			// When the type is neither CAN nor _485, or num is zero or less, neither branch runs.
			// The SendPack is then returned with no Command or Cmd set.
			if (protocolType == ProtocolTypeEnum.CAN && num > 0)
			{
				List<ProtocolItem> canProtocolList = new List<ProtocolItem>();
				// Skip/Take returns fewer than num items when start + num runs past the end of the
				// list, and num is then cut to that count.
				canProtocolList = this.BmsInstance.CANProtocolList.Skip(start).Take(num).ToList<ProtocolItem>();
				// The count byte and the array size both use this trimmed count, so the payload
				// never holds unused slots.
				num = canProtocolList.Count;
				byte[] data = new byte[num + 3];
				// ZH_CN is sent as 0, and every other language is sent as 1.
				data[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
				// A list-type byte of 0 marks the CAN list; the RS485 branch sends 1 here.
				data[1] = 0;
				data[2] = (byte)num;
				for (int i = 0; i < num; i++)
				{
					data[i + 3] = canProtocolList[i].ProtocolSerial;
				}
				byte[] packCommand = this.GenCommand(data, adr, (byte)cmd);
				sendPack.Command = packCommand;
				sendPack.Cmd = (byte)cmd;
				// PackCommand keeps the raw payload next to the framed Command.
				sendPack.PackCommand = data;
			}
			else
			{
				if (protocolType == ProtocolTypeEnum._485 && num > 0)
				{
					List<ProtocolItem> _485ProtocolList = new List<ProtocolItem>();
					// The same applies here to RS485ProtocolList.
					_485ProtocolList = this.BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList<ProtocolItem>();
					num = _485ProtocolList.Count;
					byte[] data = new byte[num + 3];
					data[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
					// This is the only byte layout that differs from the CAN branch.
					data[1] = 1;
					data[2] = (byte)num;
					for (int j = 0; j < num; j++)
					{
						data[j + 3] = _485ProtocolList[j].ProtocolSerial;
					}
					byte[] packCommand = this.GenCommand(data, adr, (byte)cmd);
					sendPack.Command = packCommand;
					sendPack.Cmd = (byte)cmd;
					sendPack.PackCommand = data;
				}
			}
			return sendPack;
		}

		public override SendPack GetSpecialPara(byte adr)
		{
			SendPack sendPack = new SendPack();
			int cmd = 100;
			byte[] packCommand = this.GenCommand(new byte[0], adr, (byte)cmd);
			sendPack.Command = packCommand;
			sendPack.Cmd = (byte)cmd;
			return sendPack;
		}

		/// <summary>
		/// This request sends an empty payload too.
		/// </summary>
		public override SendPack GetPaceSoftwareVersionInformation(byte adr)
		{
			SendPack sendPack = new SendPack();
			int cmd = 198;
			byte[] packCommand = this.GenCommand(new byte[0], adr, (byte)cmd);
			sendPack.Command = packCommand;
			sendPack.Cmd = (byte)cmd;
			// Among the requests in this file, only this one sets IsPolling.
			sendPack.IsPolling = true;
			return sendPack;
		}
	}
}
