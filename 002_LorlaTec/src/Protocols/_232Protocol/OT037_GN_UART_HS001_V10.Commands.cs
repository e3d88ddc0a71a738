/*
 * Builds the request packets this RS232 protocol sends to a battery management unit.
 * SetParamSetting and GetParamSetting each resolve a TaskManager and set a status text on the
 * shared base.BmsInstance. They then build fifteen packets, one per parameter group, and enqueue
 * them in the order written. Write packets are built from the whole BmsInstance; read packets need
 * only its address. The remaining methods build one SendPack each through GenCommand, setting a
 * command byte and an optional payload, and return it to the caller without queuing it.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 温度:℃
    /// 电压:V
    /// 电电流:A
    /// </summary>
    public partial class OT037_GN_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager comes from the BootStrapper container on every call. The local
            // variable shares the type's name, so the calls below go through this instance.
            TaskManager TaskManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" total matches the fifteen packets queued below. If a packet is added or
            // removed, this text no longer agrees with what is queued.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each Set builder receives the whole BmsInstance and takes the values to write from
            // it. Each packet is queued right after it is built, so the device gets them in this
            // order.
            var SSOTPPack = SetSingleOverChargeParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SSOTPPack);

            var SSUTPPack = SetSingleOverDisChargeParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SSUTPPack);

            var STOTPPack = SetTotalOverChargeParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(STOTPPack);

            var STUTPPack = SetTotalOverDisChargeParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(STUTPPack);

            var SCOCPack = SetChargeOverCurrentParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SCOCPack);

            var SDOCP1Pack = SetDisChargeOverCurrent1Parameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SDOCP1Pack);

            var SDOCP2Pack = SetDisChargeOverCurrent2Parameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SDOCP2Pack);

            var SFCAHAPack = SetFullParametersAndBatteryAlarm(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SFCAHAPack);

            var SBHTPPack = SetBatteryHighTemperatureParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SBHTPPack);

        
            // Battery low temperature is queued after battery high temperature. MOSFET and ambient
            // temperature groups come last, after short-circuit delay, equalization and hibernate.
            var SBLTPPack = SetBatteryLowTemperatureParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SBLTPPack);

            var SSCDPack = SetShortCircuitDelayParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SSCDPack);

            var SEPPack = SetEqualizationParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SEPPack);

            var SHPPack = SetSingleHibernateParameter(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SHPPack);

            var SMOSFETHTPPack = SetMOSFETHighTemperatureParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SMOSFETHTPPack);            

            var SATPPack = SetAmbientTemperatureParameters(base.BmsInstance);
            TaskManager.Transfer_Enqueue(SATPPack);
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager TaskManager = BootStrapper.Resolve<TaskManager>();
            // The total here also matches the fifteen read packets queued below.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            // Read builders need only the address, because a read request carries no parameter
            // values.
            var SSOTP = ReadSingleOverChargeParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SSOTP);

            var SSUTP = ReadSingleOverDisChargeParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SSUTP);

            // Total over-discharge is requested before total over-charge, the reverse of the order
            // SetParamSetting uses for writing.
            var STUTP = ReadTotalOverDisChargeParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(STUTP);

            var STOTP = ReadTotalOverChargeParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(STOTP);

            var SOCP = ReadChargeOverCurrentParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SOCP);

            var SUCP1 = ReadDisChargeOverCurrent1Parameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SUCP1);

            var SDOCP2 = ReadDisChargeOverCurrent2Parameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SDOCP2);

            var SFCAHA = ReadFullParametersAndBatteryAlarm(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SFCAHA);

            var SHTP = ReadBatteryHighTemperatureParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SHTP);

            var SLTP = ReadBatteryLowTemperatureParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SLTP);

            var SSCD = ReadShortCircuitDelayParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SSCD);

            var SEPP = GetEqualizationParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SEPP);

            var SHP = ReadSingleHibernateParameter(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SHP);

            var SMOSFETHTP = ReadMOSFETHighTemperatureParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SMOSFETHTP);            

            var SAHTP = ReadAmbientTemperatureParameters(base.BmsInstance.Adr);
            TaskManager.Transfer_Enqueue(SAHTP);            
        }
        /// <summary>
        /// Get产品软件固件序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // Command 0x60 goes with an empty payload, so GenCommand frames only the address and
            // command byte. PackCommand is left unset.
            SendPack pack1 = new SendPack();
            byte CMD = 0x60;

            var cmds = this.GenCommand(new byte[0], adr, CMD);
            pack1.Command = cmds;
            pack1.Cmd = CMD;
            return pack1;
        }
        /// <summary>
        /// Get协议列表
        /// </summary>
        /// <param name="language">0：CN 1:EN</param>
        /// <param name="protocolType">0：CAN 1: 485</param>
        /// <param name="start">起始 从0开始</param>
        /// <param name="num">数目 从1开始</param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int num)
        {
            // When num is zero or negative, or protocolType matches neither branch, neither branch
            // runs. The pack is returned with Command and Cmd still at their defaults.
            SendPack pack1 = new SendPack();
            byte CMD = 0x61;
            if (protocolType == ProtocolTypeEnum.CAN && num > 0)
            {
                List<ProtocolItem> PIL = new List<ProtocolItem>();
                // Skip and Take return fewer than num items when the list is short of start + num
                // entries, and num is then cut to that count.
                PIL = base.BmsInstance.CANProtocolList.Skip(start).Take(num).ToList();
                num = PIL.Count;
                // The payload is a three-byte header followed by one serial byte per returned
                // item. For example, with start 2, num 5 and a four-item CAN list, two items
                // remain, so num becomes 2 and data is [language, 0, 2, serial of item 2, serial
                // of item 3].
                byte[] data = new byte[num + 3];
                // The language byte is 0 for ZH_CN and 1 for every other language value.
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // The second byte marks the list type: 0 here for CAN, 1 in the RS485 branch.
                // start itself is never sent; it only selects which serials go in the payload.
                data[1] = (byte)(0);
                data[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = PIL[i].ProtocolSerial;
                }
                var cmds = this.GenCommand(data, adr, CMD);
                pack1.Command = cmds;
                pack1.Cmd = CMD;
                // PackCommand keeps the bare payload beside the framed Command bytes.
                pack1.PackCommand = data;
                return pack1;
            }
            if (protocolType == ProtocolTypeEnum._485 && num > 0)
            {
                List<ProtocolItem> PIL = new List<ProtocolItem>();
                // Same layout as the CAN branch, but read from the RS485 list. num is cut the same
                // way.
                PIL = base.BmsInstance.RS485ProtocolList.Skip(start).Take(num).ToList();
                num = PIL.Count;
                byte[] data = new byte[num + 3];
                data[0] = (byte)(language == LanguageTypeEnum.ZH_CN ? 0 : 1);
                // The only payload difference from the CAN branch is this list-type byte, which is
                // 1.
                data[1] = (byte)(1);
                data[2] = (byte)(num);
                for (int i = 0; i < num; i++)
                {
                    data[i + 3] = PIL[i].ProtocolSerial;
                }
                var cmds = this.GenCommand(data, adr, CMD);
                pack1.Command = cmds;
                pack1.Cmd = CMD;
                pack1.PackCommand = data;
                return pack1;
            }
            // This is the fallback for requests that match neither branch. The pack has no command
            // bytes.
            return pack1;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            SendPack pack1 = new SendPack();
            // Command 0xC6 is sent with an empty payload, like 0x60.
            byte CMD = 0xC6;

            var cmds = this.GenCommand(new byte[0], adr, CMD);
            pack1.Command = cmds;
            pack1.Cmd = CMD;
            // This is the only builder in this file that marks its pack as polling.
            pack1.IsPolling = true;
            return pack1;
        }
    }
}
