/*
 * Builds outgoing request packets for an RS485 battery-management protocol and parses the
 * multi-pack analog response. SetParamSetting and GetParamSetting each resolve the TaskManager,
 * set a progress label, then enqueue fifteen write or read packets in a fixed order. The
 * single-value builders wrap a payload with GenCommand and record the same command code in Cmd.
 * PACKAnalog decodes a response by walking the payload with one running offset that is shared
 * across all packs, reading big-endian 16-bit fields.
 */
using Microsoft.CSharp.RuntimeBinder;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Runtime.CompilerServices;

namespace LorlaTec.Protocols._485Protocol
{
	public partial class BS_PACE_485_KY_V11 : RS485Protocal
	{
		/// <summary>
		/// Each write packet is built from the current BmsInstance values and enqueued right away,
		/// so the queue receives them in exactly this order. The "(0/15)" label matches the fifteen
		/// packets queued here.
		/// </summary>
		public override void SetParamSetting()
		{

			TaskManager service = BootStrapper.Resolve<TaskManager>();
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
			SendPack singleOverChargeParameters = SetSingleOverChargeParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverChargeParameters);
			SendPack singleOverDisChargeParameters = SetSingleOverDisChargeParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters);
			SendPack singleOverChargeParameters2 = SetTotalOverChargeParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverChargeParameters2);
			SendPack singleOverDisChargeParameters2 = SetTotalOverDisChargeParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters2);
			SendPack singleOverChargeParameters3 = SetChargeOverCurrentParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverChargeParameters3);
			SendPack singleOverDisChargeParameters3 = SetDisChargeOverCurrent1Parameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters3);
			SendPack singleOverDisChargeParameters4 = SetDisChargeOverCurrent2Parameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters4);
			SendPack singleOverDisChargeParameters5 = SetFullParametersAndBatteryAlarm(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters5);
			SendPack singleOverDisChargeParameters6 = SetBatteryHighTemperatureParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters6);
			SendPack singleOverDisChargeParameters7 = SetBatteryLowTemperatureParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters7);
			SendPack shortCircuitPara = SetShortCircuitDelayParameters(BmsInstance);
			service.Transfer_Enqueue(shortCircuitPara);
			SendPack eqPara = SetEqualizationParameters(BmsInstance);
			service.Transfer_Enqueue(eqPara);
			SendPack hibernatePara = SetSingleHibernateParameter(BmsInstance);
			service.Transfer_Enqueue(hibernatePara);
			SendPack singleOverDisChargeParameters8 = SetMOSFETHighTemperatureParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters8);
			SendPack singleOverDisChargeParameters9 = SetAmbientTemperatureParameters(BmsInstance);
			service.Transfer_Enqueue(singleOverDisChargeParameters9);
		}

		/// <summary>
		/// This is the read counterpart of SetParamSetting: each request needs only
		/// BmsInstance.Adr. The order differs slightly from the write side, because total
		/// over-discharge is requested before total over-charge.
		/// </summary>
		public override void GetParamSetting()
		{

			TaskManager service = BootStrapper.Resolve<TaskManager>();
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
			SendPack singleOverChargeParameters = ReadSingleOverChargeParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverChargeParameters);
			SendPack singleOverDisChargeParameters = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters);
			SendPack singleOverChargeParameters2 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverChargeParameters2);
			SendPack singleOverDisChargeParameters2 = ReadTotalOverChargeParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters2);
			SendPack singleOverChargeParameters3 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverChargeParameters3);
			SendPack singleOverDisChargeParameters3 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters3);
			SendPack singleOverDisChargeParameters4 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters4);
			SendPack singleOverDisChargeParameters5 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters5);
			SendPack singleOverDisChargeParameters6 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters6);
			SendPack singleOverDisChargeParameters7 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters7);
			SendPack shortCircuitPara = ReadShortCircuitDelayParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(shortCircuitPara);
			SendPack eqPara = GetEqualizationParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(eqPara);
			SendPack hibernatePara = ReadSingleHibernateParameter(BmsInstance.Adr);
			service.Transfer_Enqueue(hibernatePara);
			SendPack singleOverDisChargeParameters8 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters8);
			SendPack singleOverDisChargeParameters9 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
			service.Transfer_Enqueue(singleOverDisChargeParameters9);
		}

		/// <summary>
		/// Returns a packet with an empty payload and command code 0 for the given address.
		/// </summary>
		public override SendPack GetProtocolSerials(byte adr)
		{
			return new SendPack
			{
				Command = GenCommand(new byte[0], adr, 0),
				Cmd = 0
			};
		}

		/// <summary>
		/// The language, protocol type and start/end range are not used here; the packet is the
		/// same empty command-0 request that GetProtocolSerials builds.
		/// </summary>
		public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
		{
			return new SendPack
			{
				Command = GenCommand(new byte[0], adr, 0),
				Cmd = 0
			};
		}

		public override SendPack GetSpecialPara(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetSoldershtsStatus(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetSoldershtsStatus(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetCalibrationParameters(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetCalibrationParameters(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetLowBatteryCutOffParameters(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetLowBatteryCutOffParameters(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetHighBatteryCutOffParameters(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetHighBatteryCutOffParameters(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetIPParameter(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetIPParameter(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetSendIntervalOfBoard(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetSendIntervalOfBoard(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetSatelliteNumOfBoard(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetMileage(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetMileage(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack SetCloudKey(BMS bms)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetCloudKey(byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetCalibrateSmallCurrent(byte adr)
		{
			throw new NotImplementedException();
		}

		public override int Connect(int canindex, int baudrate)
		{
			throw new NotImplementedException();
		}

		public override int CANPolling(uint id)
		{
			throw new NotImplementedException();
		}

		public override void AnalyseData(CAN_OBJ rPack)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Callers receive null rather than a packet, so they must check for null before enqueueing
		/// or reading Command.
		/// </summary>
		public override SendPack GetPaceSoftwareVersionInformation(byte adr)
		{
			return null;
		}

		public override CANPack CANChargingMOSFETControl(bool mosctrl, byte adr)
		{
			throw new NotImplementedException();
		}

		public override CANPack CANDisChargingMOSFETControl(bool mosctrl, byte adr)
		{
			throw new NotImplementedException();
		}

		public override SendPack GetMCUInfo(byte adr)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Address query: an empty payload sent with command code 113 to the given address.
		/// </summary>
		public SendPack GetAddress(byte adr)
		{
			return new SendPack
			{
				Command = GenCommand(new byte[0], adr, 113),
				Cmd = 113
			};
		}

		/// <summary>
		/// The packet goes to the device's current Adr and carries the new address as its single
		/// payload byte, taken from SystemCfgs[7].Configs[2].SetValue. Convert.ToByte throws if
		/// that value cannot be converted or falls outside 0–255.
		/// </summary>
		public SendPack SetAddress(BMS Instance)
		{
			return new SendPack
			{
				Command = GenCommand(new byte[1] { Convert.ToByte(Instance.SystemCfgs[7].Configs[2].SetValue) }, Instance.Adr, 112),
				Cmd = 112
			};
		}

		/// <summary>
		/// bytes[0] is skipped and bytes[1] holds the pack count when _isFF is true. The per-pack
		/// records start at bytes[2].
		/// </summary>
		public PACKAnalog PACKAnalog(byte[] bytes, bool _isFF, byte adr, int infoLen)
		{
			PACKAnalog packAnalog = new PACKAnalog();
			packAnalog.pkCount = 1;
			if (_isFF)
			{
				// A reported count of 0 is raised to 1. Any count above 32 abandons parsing and
				// returns an empty PACKAnalog: for example, 40 gives an empty result, while 0
				// parses one pack.
				packAnalog.pkCount = bytes[1];
				if (packAnalog.pkCount < 1)
				{
					packAnalog.pkCount = 1;
				}
				if (packAnalog.pkCount > 32)
				{
					return new PACKAnalog();
				}
			}
			else
			{
				// In the non-FF case only one pack is parsed. bytes[1] is still read, so the input
				// must hold at least two bytes.
				packAnalog.pkCount = 1;
				_ = bytes[1];
			}
			packAnalog.packs = new PACKData.PACKAnalogData[packAnalog.pkCount];
			// The two header bytes are stripped, so offset 0 is the first byte of the first pack's
			// record. An input shorter than two bytes fails here with a negative array size.
			byte[] data = new byte[bytes.Length - 2];
			Array.Copy(bytes, 2, data, 0, data.Length);
			int offset = 0;
			for (int i = 0; i < packAnalog.pkCount; i++)
			{
				// Without _isFF the loop runs only once, so index 0 is the only slot ever filled.
				int packIndex = (_isFF ? i : 0);
				// When infoLen is 4 or less, nothing is parsed and every entry in packs stays
				// null.
				if (infoLen > 4)
				{
					try
					{
						// offset is not reset between packs, so each pack's record begins right
						// after the previous one. Each record holds a cell count, the cell
						// voltages, a temperature count, the temperatures, then the fixed trailing
						// fields.
						int batteryNum = data[offset++];
						packAnalog.packs[packIndex] = new PACKData.PACKAnalogData();
						packAnalog.packs[packIndex].BatteryNum = batteryNum;
						packAnalog.packs[packIndex].SingleBatteryVoltages = new double[batteryNum];
						for (int j = 0; j < batteryNum; j++)
						{
							// The left operand is evaluated first, so the first byte read is the
							// high byte: 0x0C, 0xE4 gives 3300. Values are stored unscaled.
							ushort voltage = (ushort)((data[offset++] << 8) + data[offset++]);
							packAnalog.packs[packIndex].SingleBatteryVoltages[j] = voltage;
						}

						int temperatureNum = data[offset++];
						packAnalog.packs[packIndex].TemperatureNum = temperatureNum;
						packAnalog.packs[packIndex].Temperatures = new ushort[temperatureNum];
						for (int k = 0; k < temperatureNum; k++)
						{
							// Temperatures are raw unsigned 16-bit values, with the same
							// high-byte-first order as the voltages.
							ushort temperature = (ushort)((data[offset++] << 8) + data[offset++]);
							packAnalog.packs[packIndex].Temperatures[k] = temperature;
						}

						// The cast to short makes the current signed: 0xFF, 0x9C gives -100, while
						// 0x00, 0x64 gives 100.
						short packCurrent = (short)((data[offset++] << 8) + data[offset++]);
						packAnalog.packs[packIndex].PackCurrent = packCurrent;
						ushort packAllVoltage = (ushort)((data[offset++] << 8) + data[offset++]);
						packAnalog.packs[packIndex].PackAllVoltage = packAllVoltage;
						// The raw value is multiplied by 10, so 0x01, 0xF4 (500) is stored as
						// 5000.
						int packRemainingCapacity = (ushort)((data[offset++] << 8) + data[offset++]);
						packRemainingCapacity *= 10;
						packAnalog.packs[packIndex].PackRemainingCapacity = packRemainingCapacity;
						// One byte between remaining capacity and full capacity is skipped and not
						// stored.
						offset++;
						// This field uses the same ×10 scaling as remaining capacity.
						int packFullyCapacity = (ushort)((data[offset++] << 8) + data[offset++]);
						packFullyCapacity *= 10;
						packAnalog.packs[packIndex].PackFullyCapacity = packFullyCapacity;
						ushort cycles = (ushort)((data[offset++] << 8) + data[offset++]);
						packAnalog.packs[packIndex].Cycles = cycles;
						// Design capacity is also scaled by 10 but stored as a double: 0x00, 0x64
						// gives 1000.0.
						double designCapacity = (data[offset++] << 8) + data[offset++];
						designCapacity *= 10.0;
						packAnalog.packs[packIndex].PackDesignCapacity = designCapacity;
						// SOC and SOH are one byte each and close the pack's record. The next
						// pack, if any, starts at the following byte.
						packAnalog.packs[packIndex].SOC = data[offset++];
						packAnalog.packs[packIndex].SOH = data[offset++];
					}
					catch (Exception)
					{
						return new PACKAnalog();
					}
				}
			}

			// On success, packs holds pkCount entries, and entries stay null if infoLen did not
			// allow parsing.
			return packAnalog;
		}
	}
}
