/*
 * Pushes this battery protocol's protection settings to a device, or reads them back, by queuing
 * one request frame per setting group on the shared TaskManager. SetParamSetting builds fifteen
 * write frames from the values held on BmsInstance. GetParamSetting builds fifteen read frames
 * addressed only by BmsInstance.Adr. Nothing is sent here: the frames go out in the order they are
 * enqueued, and replies are handled elsewhere. The remaining methods build the serial-number and
 * protocol-name requests from GenCommand, using command byte 0x00 with an empty payload.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;


namespace LorlaTec.Protocols._232Protocol
{
	public partial class BS_PACE_232_BP_GALNETIX_V10 : RS232Protocal
	{
		/// <summary>
		/// 设置参数
		/// </summary>
		public override void SetParamSetting()
		{
			// The queue is resolved from the container, so every frame enqueued here joins the
			// same queue that other callers feed.
			TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
			// The "(0/15)" counter matches the fifteen frames enqueued below, so adding or
			// removing a setting group means changing this total too.
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(0/15)";
			//设置单体过压参数
			SendPack single_over_charge_pack = SetSingleOverChargeParameters(BmsInstance);
			// Each builder reads its values from BmsInstance at the moment it is called, so
			// settings edited after this method runs are not in the queued frames.
			taskManager.Transfer_Enqueue(single_over_charge_pack);
			//设置单体过放参数
			SendPack single_overdischarge_pack = SetSingleOverDisChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(single_overdischarge_pack);
			//设置整组过压参数
			SendPack total_over_charge_pack = SetTotalOverChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(total_over_charge_pack);
			//设置整组过放参数
			SendPack total_overdischarge_pack = SetTotalOverDisChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(total_overdischarge_pack);
			//设置充电过流参数
			SendPack charge_over_current_pack = SetChargeOverCurrentParameters(BmsInstance);
			taskManager.Transfer_Enqueue(charge_over_current_pack);
			//设置放电过流1参数
			SendPack overdischarge_over_current_1_pack = SetDisChargeOverCurrent1Parameters(BmsInstance);
			taskManager.Transfer_Enqueue(overdischarge_over_current_1_pack);
			//设置放电过流2参数
			SendPack overdischarge_over_current_2_pack = SetDisChargeOverCurrent2Parameters(BmsInstance);
			taskManager.Transfer_Enqueue(overdischarge_over_current_2_pack);
			//设置满电参数、极差保护、预告电池不均衡
			SendPack full_param_pack = SetFullParametersAndBatteryAlarm(BmsInstance);
			// A single frame carries three settings: full charge, cell voltage difference
			// protection and the imbalance warning.
			taskManager.Transfer_Enqueue(full_param_pack);
			//设置电池高温参数
			SendPack bat_high_temp_pack = SetBatteryHighTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(bat_high_temp_pack);
			//设置电池低温参数
			SendPack bat_low_temp_pack = SetBatteryLowTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(bat_low_temp_pack);
			//设置短路保护、延时参数
			SendPack short_circuit_pack = SetShortCircuitDelayParameters(BmsInstance);
			taskManager.Transfer_Enqueue(short_circuit_pack);
			//设置均衡参数
			SendPack equalization_pack = SetEqualizationParameters(BmsInstance);
			taskManager.Transfer_Enqueue(equalization_pack);
			//设置采集线休眠延时
			SendPack single_hibernate_pack = SetSingleHibernateParameter(BmsInstance);
			taskManager.Transfer_Enqueue(single_hibernate_pack);
			//MOSFET高温参数
			SendPack mos_high_temp_pack = SetMOSFETHighTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(mos_high_temp_pack);
			//设置环境温度
			SendPack amb_high_temp_pack = SetAmbientTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(amb_high_temp_pack);
		}
		/// <summary>
		/// 读取参数
		/// </summary>
		public override void GetParamSetting()
		{
			TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
			// Resets the progress text to "(0/15)" for the fifteen read requests queued below.
			BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(0/15)";
			//读取单体过压参数
			SendPack pack = ReadSingleOverChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(pack);
			//读取单体过放参数
			SendPack _pack = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(_pack);
			//读取整组过放参数
			SendPack overday_total = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
			// Unlike the write sequence, whole-pack over-discharge is read before whole-pack
			// over-voltage, so replies arrive in a different order than in SetParamSetting.
			taskManager.Transfer_Enqueue(overday_total);
			//读取整组过压参数
			SendPack over_total = ReadTotalOverChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(over_total);
			//读取充电过流参数
			SendPack over_ch = ReadChargeOverCurrentParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(over_ch);
			//读取放电过流1参数
			SendPack overday_ch1 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(overday_ch1);
			//读取放电过流2参数
			SendPack overday_ch2 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(overday_ch2);
			//读取满电参数、极差保护、预告电池不均衡
			SendPack full_param_pack = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(full_param_pack);
			//读取电池高温参数
			SendPack bat_high_temp_pack = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(bat_high_temp_pack);
			//读取电池低温参数
			SendPack bat_low_temp_pack = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(bat_low_temp_pack);
			//读取短路保护、延时参数
			SendPack short_circuit_pack = ReadShortCircuitDelayParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(short_circuit_pack);
			//读取均衡参数
			SendPack equalization_pack = GetEqualizationParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(equalization_pack);
			//读取采集线休眠延时
			SendPack single_hibernate_pack = ReadSingleHibernateParameter(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(single_hibernate_pack);
			//读取MOSFET高温参数
			SendPack mos_high_temp_pack = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(mos_high_temp_pack);
			//读取环境温度
			SendPack amb_high_temp_pack = ReadAmbientTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(amb_high_temp_pack);

		}
		/// <summary>
		/// 获取序列号
		/// </summary>
		/// <returns></returns>
		public override SendPack GetProtocolSerials(byte adr)
		{
			SendPack sp = new SendPack();
			byte cmd = 0x00;
			// Command 0x00 is sent with an empty payload, so the frame contains only what
			// GenCommand adds around the address and command byte.
			byte[] command = GenCommand(new byte[] { }, adr, cmd);
			sp.Command = command;
			sp.Cmd = cmd;
			return sp;
		}
		/// <summary>
		/// 获取协议字符串
		/// </summary>
		/// <param name="language"></param>
		/// <param name="protocolType"></param>
		/// <returns></returns>
		public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
		{
			SendPack sp = new SendPack();
			byte cmd = 0x00;
			// The frame built here is identical to the one from GetProtocolSerials. Language,
			// protocolType, start and end play no part in it; only adr changes the bytes.
			byte[] command = GenCommand(new byte[] { }, adr, cmd);
			sp.Command = command;
			sp.Cmd = cmd;
			return sp;
		}

		public override SendPack GetPaceSoftwareVersionInformation(byte adr)
		{
			// No frame is built, so a caller that enqueues or reads this result receives null for
			// this protocol.
			return null;
		}
	}
}
