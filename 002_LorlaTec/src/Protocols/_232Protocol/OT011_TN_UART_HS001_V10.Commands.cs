/*
 * Queues the parameter write and read request sequences for this protocol and builds request
 * packets asking a device for its protocol serial and for a page of protocol names.
 * SetParamSetting and GetParamSetting each put fifteen requests, in a fixed order, on the
 * TaskManager resolved from BootStrapper, after setting BmsInstance.ReadStatu to a localized label
 * with a "(0/15)" counter. The name query takes a window of CAN or RS485 protocol items from lists
 * on BmsInstance and packs their serial bytes after a three-byte header. GenCommand wraps each
 * payload with the device address and command byte.
 */
using Aspose.Cells;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace LorlaTec.Protocols._232Protocol
{
    #region 单体保护参数

    public partial class OT011_TN_UART_HS001_V10
    {
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" suffix matches the fifteen write requests queued below, and the counter
            // starts at zero.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Write builders receive the whole BmsInstance, while the read builders in
            // GetParamSetting receive only its address.
            taskManager.Transfer_Enqueue(SetSingleOverChargeParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetSingleOverDisChargeParameters(BmsInstance));

            taskManager.Transfer_Enqueue(SetTotalOverChargeParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetTotalOverDisChargeParameters(BmsInstance));

            taskManager.Transfer_Enqueue(SetChargeOverCurrentParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetDisChargeOverCurrent1Parameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetDisChargeOverCurrent2Parameters(BmsInstance));

            taskManager.Transfer_Enqueue(SetFullParametersAndBatteryAlarm(BmsInstance));

            taskManager.Transfer_Enqueue(SetBatteryHighTemperatureParameters(BmsInstance));
            taskManager.Transfer_Enqueue(SetBatteryLowTemperatureParameters(BmsInstance));

            taskManager.Transfer_Enqueue(SetShortCircuitDelayParameters(BmsInstance));

            taskManager.Transfer_Enqueue(SetEqualizationParameters(BmsInstance));

            taskManager.Transfer_Enqueue(SetSingleHibernateParameter(BmsInstance));

            taskManager.Transfer_Enqueue(SetMOSFETHighTemperatureParameters(BmsInstance));

            taskManager.Transfer_Enqueue(SetAmbientTemperatureParameters(BmsInstance));
        }

    }
    #endregion

    #region 获取单体保护参数
    /// <summary>
    /// 获取保护参数
    /// </summary>
    public partial class OT011_TN_UART_HS001_V10
    {
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Same fifteen-step counter as the write sequence, here under the "Reading" label.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            taskManager.Transfer_Enqueue(ReadSingleOverChargeParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadSingleOverDisChargeParameters(BmsInstance.Adr));

            // The reads queue total over-discharge before total over-charge, the reverse of the
            // write order in SetParamSetting.
            taskManager.Transfer_Enqueue(ReadTotalOverDisChargeParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadTotalOverChargeParameters(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(ReadChargeOverCurrentParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(ReadFullParametersAndBatteryAlarm(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(ReadBatteryHighTemperatureParameters(BmsInstance.Adr));
            taskManager.Transfer_Enqueue(ReadBatteryLowTemperatureParameters(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(ReadShortCircuitDelayParameters(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(GetEqualizationParameters(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(ReadSingleHibernateParameter(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(ReadMOSFETHighTemperatureParameters(BmsInstance.Adr));

            taskManager.Transfer_Enqueue(ReadAmbientTemperatureParameters(BmsInstance.Adr));
        }
    }

    #endregion

    #region 获取序列号

    public partial class OT011_TN_UART_HS001_V10
    {


        /// <summary>
        /// 查询序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Serial query command 0x60 carries an empty payload, so the frame holds only the
            // address and command.
            SendPack pack = new SendPack();
            byte cmd = 0x60;
            pack.Command = GenCommand(new byte[] { }, adr, cmd);
            pack.Cmd = cmd;
            return pack;
        }
        #endregion

        #region 获取协议
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> LProtocols = new List<ProtocolItem>();
                // Skip past the end yields an empty list, so num becomes 0 and the payload is just
                // the three header bytes with a count of 0. Example: with 10 CAN items, start 8
                // and num 5 give 2 items and a 5-byte payload.
                LProtocols = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = LProtocols.Count;
                byte[] Indata = new byte[num + 3];
                // Header byte 0 is the language flag, 0 for ZH_CN and 1 for any other language;
                // byte 1 picks the list, 0 here for CAN.
                Indata[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
                Indata[1] = 0;
                // The count is cast to a byte, so in the default unchecked context more than 255
                // items would wrap (256 becomes 0).
                Indata[2] = (byte)num;
                // Take(num) may return fewer than num items when start + num passes the end of the
                // list; num was cut to that count, so this loop stays within LProtocols.
                for (int i = 0; i < num; i++)
                {
                    Indata[i + 3] = LProtocols[i].ProtocolSerial;
                }
                pack.Command = GenCommand(Indata, adr, cmd);
                pack.Cmd = cmd;
                // PackCommand keeps the raw payload alongside the framed Command.
                pack.PackCommand = Indata;
                return pack;
            }
            else if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {

                List<ProtocolItem> LProtocols = new List<ProtocolItem>();
                LProtocols = BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = LProtocols.Count;
                byte[] Indata = new byte[num + 3];
                Indata[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
                // Byte 1 is 1 here to mark the RS485 list, against 0 in the CAN branch.
                Indata[1] = 1;
                Indata[2] = (byte)num;
                // As in the CAN branch, num was cut to the items taken.
                for (int i = 0; i < num; i++)
                {
                    Indata[i + 3] = LProtocols[i].ProtocolSerial;
                }
                pack.Command = GenCommand(Indata, adr, cmd);
                pack.Cmd = cmd;
                pack.PackCommand = Indata;
                return pack;
            }
            return pack;
        }
        #endregion

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Returns null rather than a SendPack, so callers get no request to send.
            return null;
        }
    }
}
