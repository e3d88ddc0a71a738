/*
 * Builds the serial packets for this protocol. SetParamSetting and GetParamSetting each create
 * fifteen packets from the current BmsInstance and queue them on the TaskManager in a fixed order,
 * while the other methods return single packets to the caller. Every packet is framed by
 * GenCommand from a payload, an address and a command byte, and that command byte is also stored
 * on the SendPack. The communication lock properties read and write config entries by key on each
 * access, and C_0xFFH takes the threshold from one of them for its 0xEE sub-command.
 */
using System.Linq;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using static LorlaTec.Common.GlobalMaster;
using ResourceManager = LorlaTec.Model.ResourceManager;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V15 : RS232Protocal
    {
        #region 获取串口数据

        /// <summary>
        /// 设置参数
        /// </summary>
        public override void SetParamSetting()
        {
            // The TaskManager is resolved on every call rather than held in a field, so packets go
            // into whatever instance the container returns at that moment.
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The status text starts the counter at zero out of fifteen, which matches the fifteen
            // packets queued below; keep this total in step with the number of packets if one is
            // added or removed.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(0/15)";

            //设置单体过压保护
            var pack1 = SetSingleOverChargeParameters(BmsInstance);
            // Each write packet is built from the whole BmsInstance, so the values sent are
            // whatever the instance holds when this method runs, and they are queued in exactly
            // this order.
            taskManager.Transfer_Enqueue(pack1);

            //设置单体过放保护
            var pack2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack2);

            //设置总体过压保护
            var pack3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack3);

            //设置总体过放保护
            var pack4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack4);

            //设置充电过流保护参数
            var pack5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack5);

            //设置放电过流一保护参数
            var pack6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack6);

            //设置放电过流二保护参数
            var pack7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack7);

            //设置满电压保护参数及电池报警参数
            var pack8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(pack8);

            //电池高温保护设置
            var pack9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack9);

            //电池低温保护设置
            var pack10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack10);

            //设置短路延时时间
            var pack11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack11);

            //设置均衡压差及音响选项
            var pack12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack12);

            //设置单体休眠参数
            var pack13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(pack13);

            //MOS管高温保护设置
            var pack14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack14);

            //环境高温保护设置
            var pack15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // Same status scheme as the write path, but every read packet is built only from the
            // board address Adr, not from any stored values.
            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(0/15)";

            //读取单体过压保护参数
            var pack1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack1);

            //读取单体过放保护参数
            var pack2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack2);

            //读取总过放保护参数
            var pack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            // Here the total over-discharge read is queued before the total over-charge read, the
            // reverse of their order in SetParamSetting.
            taskManager.Transfer_Enqueue(pack3);

            //读取总过压保护参数
            var pack4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack4);

            //读取充电过流保护参数
            var pack5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack5);

            //读取放电过流一保护参数
            var pack6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack6);

            //读取放电过流二保护参数
            var pack7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack7);

            //读取满电压保护设置参数及电池报警参数
            var pack8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack8);

            //读取电池高温保护参数
            var pack9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack9);

            //读取电池低温保护参数
            var pack10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack10);

            //读取短路延时时间
            var pack11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack11);

            //获取均衡压差及音响选项
            var pack12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack12);

            //读取单体休眠参数
            var pack13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack13);

            //读取MOS管高温保护参数
            var pack14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack14);

            //环境高温保护设置
            var pack15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(pack15);
        }

        /// <summary>
        /// 获取通讯防盗序列号
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr)
        {
            var info = new SendPack();
            var cmd = (byte)0x00;
            // Command byte 0x00 with an empty payload, so the packet carries only what GenCommand
            // adds around the address and the command byte.
            var command = GenCommand(new byte[] { }, adr, cmd);

            info.Command = command;
            info.Cmd = cmd;
            return info;
        }

        /// <summary>
        /// 获取保护板信号名称。
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            var info = new SendPack();
            var cmd = (byte)0x00;
            // language, protocolType, start and end are not used, so this packet is the same as
            // the one GetProtocolSerials builds for the same address.
            var command = GenCommand(new byte[] { }, adr, cmd);

            info.Command = command;
            info.Cmd = cmd;
            return info;
        }
        #endregion

        #region 其他
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // No version packet is built for this protocol; callers get null and have to check for
            // it before reading Command or Cmd.
            return null;
        }
        #endregion

        #region 基本参数

        #region 通讯防盗锁属性
        /// <summary>
        /// Each get or set looks up the "CommlockThreshold" entry again and uses its numeric
        /// SetValue; C_0xFFH reads this value when it builds the 0xEE threshold sub-command.
        /// </summary>
        public double CommunicationAntiTheftThreshold
        {
            get
            {
                var config = GetSystemConfig("CommlockThreshold");
                return config.SetValue;
            }
            set
            {
                var config = GetSystemConfig("CommlockThreshold");
                config.SetValue = value;
            }
        }

        /// <summary>
        /// Same pattern for the enable state, stored as text in the SetStrValue of the
        /// "CommlockEnabledStatus" entry.
        /// </summary>
        public string CommunicationAntiTheftEnableState
        {
            get
            {
                var config = GetSystemConfig("CommlockEnabledStatus");
                return config.SetStrValue;
            }
            set
            {
                var config = GetSystemConfig("CommlockEnabledStatus");
                config.SetStrValue = value;
            }
        }

        /// <summary>
        /// Same pattern for the protected state, stored as text in the SetStrValue of the
        /// "CommlockProtectStatus" entry.
        /// </summary>
        public string CommunicationAntiTheftProtectedState
        {
            get
            {
                var config = GetSystemConfig("CommlockProtectStatus");
                return config.SetStrValue;
            }
            set
            {
                var config = GetSystemConfig("CommlockProtectStatus");
                config.SetStrValue = value;
            }
        }
        #endregion

        /// <summary>
        /// 读取参数0xFF(此命令用于设置通讯防盗阈值，注意如果使能在协议通讯后需要重新连接才能起作用)
        /// </summary>
        public override object C_0xFFH(dynamic data)
        {
            var info = new SendPack();
            var cmd = (byte)0xFF;

            var subCommand = new byte[1];

            // data is dynamic and is cast to byte at run time; that byte is both the switch key
            // and the first payload byte in every branch.
            var headerCmd = (byte)data;
            switch (headerCmd)
            {
                case 0xEC://0xEC-通讯防盗锁使能
                case 0xED:
                    subCommand[0] = headerCmd;
                    // For 0xEC and 0xED the sub-command byte is followed by the bytes of
                    // RandomChar, so the payload is one byte longer than RandomChar.
                    subCommand = subCommand.Concat(RandomChar).ToArray();
                    break;
                case 0xEE://0xEE-通讯防盗锁阈值设置
                    subCommand[0] = headerCmd;
                    // For 0xEE the payload is the sub-command byte followed by the converted
                    // CommunicationAntiTheftThreshold, so the threshold has to be set on its
                    // config entry before this call.
                    subCommand = subCommand.Concat(Int2ByteArray(this.CommunicationAntiTheftThreshold)).ToArray();
                    break;

                default:
                    // Any other sub-command is sent as a one-byte payload with nothing after it.
                    subCommand[0] = headerCmd;
                    break;
            }

            // The frame uses the address of the current BmsInstance, not an argument, and command
            // byte 0xFF for every sub-command.
            var command = GenCommand(subCommand, BmsInstance.Adr, cmd);
            info.Command = command;
            info.Cmd = cmd;

            return info;
        }
        #endregion
    }
}
