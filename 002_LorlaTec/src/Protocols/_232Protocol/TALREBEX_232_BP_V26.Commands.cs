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
		/// Queues the fifteen write commands in a fixed order. The "(0/15)" status text assumes
		/// exactly fifteen packs, so update it if a command is added or removed.
		/// </summary>
		public override void SetParamSetting()
		{
			TaskManager instance = BootStrapper.Resolve<TaskManager>();
			this.BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
			SendPack transfer = base.SetSingleOverChargeParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer);
			SendPack transfer2 = base.SetSingleOverDisChargeParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer2);
			SendPack transfer3 = base.SetTotalOverChargeParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer3);
			SendPack transfer4 = base.SetTotalOverDisChargeParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer4);
			SendPack transfer5 = base.SetChargeOverCurrentParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer5);
			SendPack transfer6 = base.SetDisChargeOverCurrent1Parameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer6);
			SendPack transfer7 = base.SetDisChargeOverCurrent2Parameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer7);
			SendPack transfer8 = base.SetFullParametersAndBatteryAlarm(this.BmsInstance);
			instance.Transfer_Enqueue(transfer8);
			SendPack transfer9 = base.SetBatteryHighTemperatureParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer9);
			SendPack transfer10 = base.SetBatteryLowTemperatureParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer10);
			SendPack transfer11 = base.SetShortCircuitDelayParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer11);
			SendPack transfer12 = base.SetEqualizationParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer12);
			SendPack transfer13 = base.SetSingleHibernateParameter(this.BmsInstance);
			instance.Transfer_Enqueue(transfer13);
			SendPack transfer14 = base.SetMOSFETHighTemperatureParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer14);
			SendPack transfer15 = base.SetAmbientTemperatureParameters(this.BmsInstance);
			instance.Transfer_Enqueue(transfer15);
		}

		/// <summary>
		/// Queues the fifteen matching read commands, and the "(0/15)" status assumes that count.
		/// Here total over-discharge is read before total over-charge, which is the reverse of the
		/// write order.
		/// </summary>
		public override void GetParamSetting()
		{
			TaskManager instance = BootStrapper.Resolve<TaskManager>();
			this.BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
			SendPack transfer = base.ReadSingleOverChargeParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer);
			SendPack transfer2 = base.ReadSingleOverDisChargeParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer2);
			SendPack transfer3 = base.ReadTotalOverDisChargeParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer3);
			SendPack transfer4 = base.ReadTotalOverChargeParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer4);
			SendPack transfer5 = base.ReadChargeOverCurrentParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer5);
			SendPack transfer6 = base.ReadDisChargeOverCurrent1Parameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer6);
			SendPack transfer7 = base.ReadDisChargeOverCurrent2Parameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer7);
			SendPack transfer8 = base.ReadFullParametersAndBatteryAlarm(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer8);
			SendPack transfer9 = base.ReadBatteryHighTemperatureParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer9);
			SendPack transfer10 = base.ReadBatteryLowTemperatureParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer10);
			SendPack transfer11 = base.ReadShortCircuitDelayParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer11);
			SendPack transfer12 = base.GetEqualizationParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer12);
			SendPack transfer13 = base.ReadSingleHibernateParameter(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer13);
			SendPack transfer14 = base.ReadMOSFETHighTemperatureParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer14);
			SendPack transfer15 = base.ReadAmbientTemperatureParameters(this.BmsInstance.Adr);
			instance.Transfer_Enqueue(transfer15);
		}

		/// <summary>
		/// Builds the request for the list of supported protocol numbers, with command 96 and an
		/// empty payload.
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
		/// Builds a request for protocol names. The payload is a language byte, a bus byte (0 =
		/// CAN, 1 = RS485), a count, then one protocol serial per item. Any other bus type, or num
		/// of zero or less, returns a SendPack with no Command set.
		/// </summary>
		public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
		{
			SendPack sendPack = new SendPack();
			int cmd = 97;
			if (protocolType == ProtocolTypeEnum.CAN && num > 0)
			{
				List<ProtocolItem> canProtocolList = new List<ProtocolItem>();
				// Skip/Take returns fewer than num items when start + num runs past the end of the
				// list, and num is then cut to that count.
				canProtocolList = this.BmsInstance.CANProtocolList.Skip(start).Take(num).ToList<ProtocolItem>();
				num = canProtocolList.Count;
				byte[] data = new byte[num + 3];
				// Zero asks for Chinese names, and every other language asks for English.
				data[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
				data[1] = 0;
				// The count is cast to a byte, so num must stay at or below 255. For example, num
				// = 4 gives a 7-byte payload: lang, 0, 4, s0..s3.
				data[2] = (byte)num;
				for (int i = 0; i < num; i++)
				{
					data[i + 3] = canProtocolList[i].ProtocolSerial;
				}
				byte[] packCommand = this.GenCommand(data, adr, (byte)cmd);
				sendPack.Command = packCommand;
				sendPack.Cmd = (byte)cmd;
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
					byte[] data2 = new byte[num + 3];
					data2[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
					// A bus byte of 1 selects RS485, where the CAN branch above sends 0.
					data2[1] = 1;
					data2[2] = (byte)num;
					for (int j = 0; j < num; j++)
					{
						data2[j + 3] = _485ProtocolList[j].ProtocolSerial;
					}
					byte[] packCommand2 = this.GenCommand(data2, adr, (byte)cmd);
					sendPack.Command = packCommand2;
					sendPack.Cmd = (byte)cmd;
					sendPack.PackCommand = data2;
				}
			}
			return sendPack;
		}

		/// <summary>
		/// Requests the special parameters with command 100 and no payload.
		/// </summary>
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
		/// Requests the firmware version with command 198 and no payload. Only this request is
		/// marked as polling.
		/// </summary>
		public override SendPack GetPaceSoftwareVersionInformation(byte adr)
		{
			SendPack sendPack = new SendPack();
			int cmd = 198;
			byte[] packCommand = this.GenCommand(new byte[0], adr, (byte)cmd);
			sendPack.Command = packCommand;
			sendPack.Cmd = (byte)cmd;
			sendPack.IsPolling = true;
			return sendPack;
		}
	}
}
