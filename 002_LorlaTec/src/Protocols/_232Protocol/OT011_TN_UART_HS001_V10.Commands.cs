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
            // Fifteen write requests are queued below, matching the "(0/15)" shown as the starting
            // progress.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each Set... call builds its request from the current values in BmsInstance, so those
            // values must be filled in before this method runs.
            var s1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s1);
            var s2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s2);

            var s3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s3);
            var s4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s4);

            var s5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s5);
            var s6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(s6);
            var s7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(s7);

            var s8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(s8);

            var s9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s9);
            var s10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s10);

            var s11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s11);

            var s12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s12);

            var s13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(s13);

            var s14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s14);

            var s15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(s15);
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
            // The "(0/15)" counter assumes exactly fifteen read requests follow; update it if a
            // group is added or removed.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            var c1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c1);
            var c2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c2);

            // Total over-discharge is queued ahead of total over-charge, the reverse of the write
            // order in SetParamSetting; requests go out in enqueue order, so keep this in mind
            // when matching replies or progress to a parameter group.
            var c4 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c4);
            var c3 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c3);

            var c5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c5);
            var c6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c6);
            var c7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c7);

            var c8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c8);

            var c9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c9);
            var c10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c10);

            var c11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c11);

            var c12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c12);

            var c13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c13);

            var c14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c14);

            var c15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(c15);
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
            SendPack pack = new SendPack();
            // Serial-number query: an empty payload with command code 0x60.
            byte cmd = 0x60;
            byte[] c = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = c;
            pack.Cmd = cmd;
            return pack;
        }
        #endregion

        #region 获取协议
        /// <summary>
        /// Builds a 0x61 request listing the serials of protocol items start..start+num-1 from the
        /// list chosen by protocolType. Payload layout: [language, list type, count, serial...], so
        /// with num = 4 the payload is 7 bytes. For any protocol type other than CAN or _485, or
        /// when num is zero or negative, the returned pack has no Command or Cmd set.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            SendPack pack = new SendPack();
            byte cmd = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> LProtocols = new List<ProtocolItem>();
                LProtocols = BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = LProtocols.Count;
                byte[] Indata = new byte[num + 3];
                // Language byte: 0 for Simplified Chinese, 1 for every other language.
                Indata[0] = (byte)((language == LanguageTypeEnum.ZH_CN) ? 0 : 1);
                // 0 marks the CAN list here; the RS485 branch sends 1 in this slot.
                Indata[1] = 0;
                // The count is cast to a byte, so num above 255 wraps around while the payload
                // still holds num serials.
                Indata[2] = (byte)num;
                // Take(num) may return fewer than num items when start + num passes the end of the
                // list; num was cut to that count, so this loop stays within LProtocols.
                for (int i = 0; i < num; i++)
                {
                    Indata[i + 3] = LProtocols[i].ProtocolSerial;
                }
                byte[] data = GenCommand(Indata, adr, cmd);
                pack.Command = data;
                pack.Cmd = cmd;
                // PackCommand keeps the payload without the GenCommand framing, alongside the
                // framed Command.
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
                Indata[1] = 1;
                Indata[2] = (byte)num;
                // As in the CAN branch, num was cut to the items taken.
                for (int i = 0; i < num; i++)
                {
                    Indata[i + 3] = LProtocols[i].ProtocolSerial;
                }
                byte[] data = GenCommand(Indata, adr, cmd);
                pack.Command = data;
                pack.Cmd = cmd;
                pack.PackCommand = Indata;
                return pack;
            }
            return pack;
        }
        #endregion

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // Always returns null; callers must handle a missing pack.
            return null;
        }
    }
}
