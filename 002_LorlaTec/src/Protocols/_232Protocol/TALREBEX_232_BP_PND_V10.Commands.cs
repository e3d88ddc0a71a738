/*
 * Builds the command packets this RS-232 battery-management protocol sends to a BMS at a given
 * address. Each builder fills a SendPack with a frame from GenCommand (payload, address, command
 * code) and the bare command code. SetParamSetting and GetParamSetting run batch jobs: they get
 * the shared TaskManager, set a progress label on BmsInstance, then enqueue fifteen packets in a
 * fixed sequence. Write builders read the values to send from the BMS model's configuration
 * groups, while read builders need only the device address.
 */
using Panuon.UI.Silver;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using System;
using System.Windows;
using LorlaTec.Abstract;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_PND_V10 : RS232Protocal
    {
        public override int ModbusPolling()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Pushes every editable parameter group to the device, building each write packet from the
        /// current values held in BmsInstance.
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager comes from the application container, so packets here join the same
            // transfer queue as other requests. Each packet is built and enqueued before the next
            // one is built.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" counter matches the fifteen write packets enqueued below; if a group is
            // added or removed, this total has to change with it.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            //单体保护电压设置
            SendPack singpv = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(singpv);

            //单体保护电压设置
            SendPack singpv1 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(singpv1);

            //组合保护电压设置
            SendPack totalpv = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalpv);

            //组合保护电压设置
            SendPack totalpv1 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(totalpv1);

            //充电过流电流
            SendPack chargeOverCurrent = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(chargeOverCurrent);

            //一级放电过流电流
            SendPack disChargeOverCurrent = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(disChargeOverCurrent);

            //二级放电过流电流
            SendPack disChargeOverCurrent1 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(disChargeOverCurrent1);

            //满参数设置
            SendPack fpset = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(fpset);

            //电池高温设置
            SendPack BHTemp = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(BHTemp);

            //电池低温设置
            SendPack BLTemp = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(BLTemp);

            //短路延时设置
            SendPack scds = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(scds);

            //均衡电压设置
            SendPack etv = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(etv);

            //单体休眠参数
            SendPack single = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(single);

            //MOSFET 高温保护设置
            SendPack mt = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(mt);

            //环境温度保护设置
            SendPack ambtp = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(ambtp);
        }

        /// <summary>
        /// Read counterpart of SetParamSetting: it queues one request per parameter group. Each
        /// request is built only from BmsInstance.Adr, so no model values are needed before
        /// calling.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // As with the write batch, the "/15" total equals the number of read packets enqueued
            // in this method.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack singov = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singov);

            SendPack singov1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(singov1);

            // Total over-discharge is requested before total over-charge, which is the reverse of
            // the write sequence. Anything that depends on reply order sees this sequence.
            SendPack totalov1 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalov1);

            SendPack totalov = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(totalov);

            SendPack chargeovc = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(chargeovc);

            SendPack disovc = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(disovc);

            SendPack disovc1 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(disovc1);

            SendPack fpset = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(fpset);

            SendPack BHTemp = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(BHTemp);

            SendPack BLTemp = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(BLTemp);

            SendPack scds = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(scds);

            // This read uses a Get-prefixed builder, while the other reads use Read-prefixed
            // builders.
            SendPack etv = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(etv);

            SendPack single = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(single);

            SendPack mt = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(mt);

            SendPack ambtp = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(ambtp);
        }

        /// <summary>
        /// Builds a bare query: empty payload and command code 0, framed with the target address.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack sendModel = new SendPack();
            byte cmd = 0;
            // A zero-length payload still goes through GenCommand, so the frame carries address
            // and code with no data bytes.
            byte[] buff = GenCommand(new byte[0], adr, cmd);
            sendModel.Command = buff;
            sendModel.Cmd = cmd;
            return sendModel;
        }

        /// <summary>
        /// Only adr affects the result; language, protocolType, start and end are ignored, so the
        /// packet is byte-for-byte the one GetProtocolSerials produces for the same address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            SendPack sendModel = new SendPack();
            byte cmd = 0;
            byte[] buff = GenCommand(new byte[0], adr, cmd);
            sendModel.Command = buff;
            sendModel.Cmd = cmd;
            return sendModel;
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

        /// <summary>
        /// 设置欠压保护参数
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public override SendPack SetLowBatteryCutOffParameters(BMS Instance)
        {
            // Write of the low-battery cut-off value as a one-byte payload under command code 147.
            SendPack sendModel = new SendPack();
            byte cmd = 147;
            // The value sits in configuration group 8, first entry. SystemCfgs must have at least
            // nine groups and that group at least one config, or the indexing fails before any
            // packet is built.
            var value = Instance.SystemCfgs[8].Configs[0].SetValue;
            // The cast keeps a single byte, so only values within 0–255 reach the device as
            // entered. For example, a SetValue of 42 is sent as the payload byte 0x2A.
            byte[] buff = GenCommand(new byte[1] { (byte)(value) },
                Instance.Adr, cmd);
            sendModel.Command = buff;
            // The pack carries both the framed bytes and the bare code, so the code can be read
            // later without parsing the frame.
            sendModel.Cmd = cmd;
            return sendModel;
        }

        /// <summary>
        /// 获取欠压保护参数
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetLowBatteryCutOffParameters(byte adr)
        {
            SendPack sendModel = new SendPack();
            // Read code 146 is one less than the matching write code 147. The high cut-off pair
            // below follows the same rule: 148 reads and 149 writes.
            byte cmd = 146;
            // A read sends no payload; only address and code identify the request.
            byte[] buff = GenCommand(new byte[0], adr, cmd);
            sendModel.Command = buff;
            sendModel.Cmd = cmd;
            return sendModel;
        }

        /// <summary>
        /// 设置过压停充参数
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public override SendPack SetHighBatteryCutOffParameters(BMS Instance)
        {
            // Same layout as the low cut-off write, but under command code 149.
            SendPack sendModel = new SendPack();
            byte cmd = 149;
            // The value is the second entry of configuration group 8, next to the low cut-off
            // value at index 0. Group 8 therefore needs at least two configs.
            var value = Instance.SystemCfgs[8].Configs[1].SetValue;
            // As with the low cut-off write, the value is cast to one byte, so values within 0–255
            // are sent unchanged.
            byte[] buff = GenCommand(new byte[1] { (byte)(value) },
                Instance.Adr, cmd);
            sendModel.Command = buff;
            sendModel.Cmd = cmd;
            return sendModel;
        }

        /// <summary>
        /// 获取过压停充参数
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetHighBatteryCutOffParameters(byte adr)
        {
            // Query for the high cut-off value, with an empty payload under code 148.
            SendPack sendModel = new SendPack();
            byte cmd = 148;
            byte[] buff = GenCommand(new byte[0], adr, cmd);
            sendModel.Command = buff;
            sendModel.Cmd = cmd;
            return sendModel;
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

        public override SendPack GetCalibrateSmallCurrent(byte adr)
        {
            throw new NotImplementedException();
        }

        public override SendPack GetCloudKey(byte adr)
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

        public override void AnalyseData(Enums.CAN_OBJ rPack)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns no packet, so callers receive null instead of a SendPack for this request and
        /// must not pass the result on as a command.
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
    }
}
