/*
 * Builds the battery-management parameter requests for this RS232 protocol and queues them for
 * transfer. SetParamSetting and GetParamSetting each resolve the shared TaskManager and set a
 * progress label reading "(0/15)". They then enqueue fifteen packets, one per parameter group,
 * each made by a helper from the RS232Protocal base class. Write packets are built from the whole
 * BmsInstance, while read packets need only its Adr. The remaining overrides return one fixed
 * query packet with command code 0, or null.
 */
using System;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Interface;
using LorlaTec.Enums;
using LorlaTec.Service;

using static LorlaTec.Model.ResourceManager;
using static System.BitConverter;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class BS_PACE_232_LL_V10 : RS232Protocal
	{
		/// <summary>
		/// Each parameter group is built and queued before the next group is built. The fifteen Set
		/// helpers match the fifteen in the "(0/15)" progress label. Adding or removing a group
		/// therefore makes that label's total wrong.
		/// </summary>
		public override void SetParamSetting()
		{
			// The TaskManager is resolved from BootStrapper on every call. Every packet below goes
			// into that one queue, in the order it is enqueued here.
			var taskManager = BootStrapper.Resolve<TaskManager>();
			//设置
			//设置进度条
			BmsInstance.ReadStatu = Current.GetStringResourceByKey("Writing") + "(0/15)";

			//电芯过压告警值
			//电芯过压保护值
			SendPack cov = base.SetSingleOverChargeParameters(BmsInstance);
			// Each Set helper takes the full BmsInstance, so the values written come from the
			// instance's current state at the moment this method runs.
			taskManager.Transfer_Enqueue(cov);

			//电芯过放告警值
			//电芯过放保护值
			SendPack cuv = base.SetSingleOverDisChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(cuv);

			//总压过压告警值
			//总压过压保护值
			SendPack tov = base.SetTotalOverChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(tov);

			//总压过放告警值
			//总压过放保护值
			SendPack tuv = base.SetTotalOverDisChargeParameters(BmsInstance);
			taskManager.Transfer_Enqueue(tuv);

			//充电过流告警值
			//充电过流保护值
			SendPack coc = base.SetChargeOverCurrentParameters(BmsInstance);
			taskManager.Transfer_Enqueue(coc);

			//放电过流告警值
			//放电过流保护延时
			//放电过流保护恢复值
			//放电过流保护值
			SendPack doc1 = base.SetDisChargeOverCurrent1Parameters(BmsInstance);
			taskManager.Transfer_Enqueue(doc1);

			//放电过流2告警值
			//放电过流2保护延时
			//放电过流2保护恢复值
			//放电过流2保护值
			SendPack doc2 = base.SetDisChargeOverCurrent2Parameters(BmsInstance);
			taskManager.Transfer_Enqueue(doc2);

			////满充电压值
			////满充电流值
			////总压不平衡告警
			////均衡开启压差
			////电芯压差过高
			SendPack fcv = base.SetFullParametersAndBatteryAlarm(BmsInstance);
			taskManager.Transfer_Enqueue(fcv);

			////电池温度过高告警值
			////电池温度过高告警恢复值
			////电池温度低温告警值
			////电池温度低温告警恢复值
			SendPack bht = base.SetBatteryHighTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(bht);

			////电池高温告警值
			SendPack blt = base.SetBatteryLowTemperatureParameters(BmsInstance);
			// The low-temperature group is queued as its own packet, separate from the
			// high-temperature group before it.
			taskManager.Transfer_Enqueue(blt);

			////短路保护延时
			SendPack scd = base.SetShortCircuitDelayParameters(BmsInstance);
			taskManager.Transfer_Enqueue(scd);

			////均衡开启压差
			////均衡结束压差
			////均衡延时
			////均衡开启静置
			////均衡条件
			////低温均衡高温限制
			////低温均衡低温限制
			SendPack beq = base.SetEqualizationParameters(BmsInstance);
			taskManager.Transfer_Enqueue(beq);

			////单体休眠压差
			////单体休眠电压
			SendPack beqcv = base.SetSingleHibernateParameter(BmsInstance);
			taskManager.Transfer_Enqueue(beqcv);

			////MOS温度高温限制
			////MOS温度高温恢复
			SendPack mty = base.SetMOSFETHighTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(mty);

			////环境温度高温限制
			////环境温度高温恢复
			SendPack evt = base.SetAmbientTemperatureParameters(BmsInstance);
			taskManager.Transfer_Enqueue(evt);
		}

		/// <summary>
		/// The read requests carry only the device address. Their results are not returned here;
		/// this method only queues the requests.
		/// </summary>
		public override void GetParamSetting()
		{
			var taskManager = BootStrapper.Resolve<TaskManager>();
			//读取
			//读取进度条
			BmsInstance.ReadStatu = Current.GetStringResourceByKey("Reading") + "(0/15)";
			//电芯过压告警值
			//电芯过压保护值
			//获取默认值
			SendPack cov = base.ReadSingleOverChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(cov);

			//电芯过放告警值
			//电芯过放保护值
			//获取默认值
			SendPack cuv = base.ReadSingleOverDisChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(cuv);

			//获取默认值
			//总压过放告警值
			//总压过放保护值
			SendPack tov = base.ReadTotalOverDisChargeParameters(BmsInstance.Adr); 
			// The queue order differs from SetParamSetting: total over-discharge is queued before
			// total over-charge. Here tov holds the over-discharge read and tuv holds the
			// over-charge read.
			taskManager.Transfer_Enqueue(tov);

			//总压过压告警值
			//总压过压保护值
			//获取默认值
			SendPack tuv = base.ReadTotalOverChargeParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(tuv);

			//充电过流告警值
			//充电过流保护值
			//获取默认值
			SendPack coc = base.ReadChargeOverCurrentParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(coc);

			//放电过流告警值
			//放电过流保护延时
			//放电过流保护恢复值
			//放电过流保护值
			//获取默认值
			SendPack doc1 = base.ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(doc1);

			//放电过流2告警值
			//放电过流2保护延时
			//放电过流2保护恢复值
			//放电过流2保护值
			//获取默认值
			SendPack doc2 = base.ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(doc2);

			////满充电压值
			////满充电流值
			////总压不平衡告警
			////均衡开启压差
			////电芯压差过高
			////读取默认数据
			SendPack fcv = base.ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(fcv);

			////电池温度过高告警值
			////电池温度过高告警恢复值
			////电池温度低温告警值
			////电池温度低温告警恢复值
			////获取默认值
			SendPack bht = base.ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(bht);

			//电池高温告警值
			SendPack blt = base.ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(blt);

			////短路保护延时
			SendPack scd = base.ReadShortCircuitDelayParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(scd);

			////均衡开启压差
			////均衡结束压差
			////均衡延时
			////均衡开启静置
			////均衡条件
			////低温均衡高温限制
			////低温均衡低温限制0x43
			SendPack beq = base.GetEqualizationParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(beq);

			////单体休眠压差
			////单体休眠电压
			SendPack beqcv = base.ReadSingleHibernateParameter(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(beqcv);

			////MOS温度高温限制
			////MOS温度高温恢复
			SendPack mty = base.ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(mty);

			////环境温度高温限制
			////环境温度高温恢复
			SendPack evt = base.ReadAmbientTemperatureParameters(BmsInstance.Adr);
			taskManager.Transfer_Enqueue(evt);
		}

		/// <summary>
		/// Builds a query with an empty payload and command code 0 for the given address. Cmd is
		/// stored next to the framed bytes so a caller can tell which command the packet carries.
		/// </summary>
		public override SendPack GetProtocolSerials(byte adr)
		{
			SendPack pms = new SendPack();
			byte cmd = 0;

			// A zero-length payload means the frame holds only what GenCommand adds around the
			// address and command.
			byte[] queryCmd = base.GenCommand(new byte[0] { }, adr, cmd);
			pms.Command = queryCmd;
			pms.Cmd = cmd;
			return pms;
		}

		/// <summary>
		/// </summary>
		/// <param name="start">设备最小地址</param>
		/// <param name="end">设备最大地址</param>
		public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr,int start,int end)
		{
			// The language, protocolType, start and end arguments are not used. The result is the
			// same command-0 packet that GetProtocolSerials builds for this address.
			SendPack pms = new SendPack();
			byte cmd = 0;
			byte[] queryCmd = base.GenCommand(new byte[0] { }, adr, cmd);
			pms.Command = queryCmd;
			pms.Cmd = cmd;
			return pms;
		}

		/// <summary>
		/// No packet is built for this request. Callers receive null and must handle it before
		/// reading Command or Cmd.
		/// </summary>
		public override SendPack GetPaceSoftwareVersionInformation(byte adr)
		{
			return null;
		}
	}
}
