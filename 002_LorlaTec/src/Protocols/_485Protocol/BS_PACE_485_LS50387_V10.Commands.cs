/*
 * Builds the RS485 request frames for a battery management board and decodes its multi-pack analog
 * reply. Each builder picks a one-byte register code and an optional payload and passes both, with
 * the device address, to GenCommand. It stores the result on a SendPack with Command holding the
 * frame bytes and Cmd holding the register code. SetParamSetting and GetParamSetting resolve the
 * shared TaskManager and queue one frame per parameter group in a fixed order, reading values and
 * the address from BmsInstance. PACKAnalog is independent of the builders and turns a raw reply
 * into per-pack cell voltages, temperatures, current and capacities.
 */
using System;
using System.Linq;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// 协议：8个字节半双工485_LS (2016年11月5号版本)  协议初步对接
    /// 2016-12-30 完成基本的通信交互 如参数读写①、④、⑤、③档读写    
    /// 2016-12-31 完成有①读写 ②读写、⑥读写、⑦读写、⑧读写、③、④、⑤档参数读写
    /// 2017-01-01 完成有⑨读写、⑩读写、⑤读写
    /// 2017-01-03:增加对以下软件版本的兼容:LY_S80(170413V301)、RF8_LS1(170126V101)
    ///                                    测试每帧的间隔时间设置实时生效          
    /// Version：LS1(12/8/201612/08/2016)
    /// </summary>
    public partial class BS_PACE_485_LS50387_V10 : RS485Protocal
    {
        /// <summary>
        /// 下发设置
        /// </summary>
        public override void SetParamSetting()
        {
            // The write batch sets the progress text and then builds and queues one frame per
            // parameter group, using the current BmsInstance values. Each frame is built just
            // before it is queued. A helper that throws therefore ends the method and leaves every
            // earlier frame already queued.
            TaskManager Task = BootStrapper.Resolve<TaskManager>();
            //发送命令进度条
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            //（2071）一体化高精度单体充电过压值D
            var senPack = SetSingleOverChargeParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack);

            //（2073）一体化单体放电过压值D
            var senPack1 = SetSingleOverDisChargeParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack1);

            //（2076）一体化充电高压D
            var senPack2 = SetTotalOverChargeParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack2);

            //（2078）一体化放电高压D
            var senPack3 = SetTotalOverDisChargeParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack3);

            //（2079）一体化充电过流D
            var senPack4 = SetChargeOverCurrentParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack4);

            //（2109）一体化放电过流D
            var senPack5 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            Task.Transfer_Enqueue(senPack5);

            //（2111）一体化放电过流D
            var senPack6 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            Task.Transfer_Enqueue(senPack6);

            //(208A)一体化均充总压设置D
            var senPack9 = SetFullParametersAndBatteryAlarm(BmsInstance);
            Task.Transfer_Enqueue(senPack9);

            //（208C）一体化电池高温设置D
            var senPack10 = SetBatteryHighTemperatureParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack10);

            //（209E）一体化电池低温行置D
            var senPack12 = SetBatteryLowTemperatureParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack12);

            //（2113）一体化短路保护延时D
            var senPack18 = SetShortCircuitDelayParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack18);

            //（208E）均衡压差值D
            var senPack20 = SetEqualizationParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack20);

            //（208F）进入休眠的压差值D
            var senPack21 = SetSingleHibernateParameter(BmsInstance);
            Task.Transfer_Enqueue(senPack21);

            //(20A0)一体化MOS管温度D
            var senPack23 = SetMOSFETHighTemperatureParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack23);

            //（20A6）一体化环境温度D
            var senPack28 = SetAmbientTemperatureParameters(BmsInstance);
            Task.Transfer_Enqueue(senPack28);

            // The batch ends with the 0xE8 frame. It carries recovery thresholds and temperature
            // limits that the other Set helpers do not send.
            var senPack49 = C_0xE8H(BmsInstance);
            Task.Transfer_Enqueue(senPack49);
        }
        /// <summary>
        /// Mirrors SetParamSetting for reading, but each Read helper gets only the device address
        /// rather than the whole BMS instance.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager Task = BootStrapper.Resolve<TaskManager>();
            //发送命令进度条
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            //（2070）一体化高精度单体充电过压值D[07-D0-20-70-03-70-20-72-5D]
            var senPack = ReadSingleOverChargeParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack);

            //(2073)一体化单体放电过压值D[07-D0-20-73-03-73-20-75-5A]
            var senPack1 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack1);

            //（2078 ）一体化放电高压D[07-D0-20-78-03-78-20-7A-58]
            var senPack3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            // Total discharge (2078) is queued before total charge (2076) here, while the write
            // batch queues them in the opposite order.
            Task.Transfer_Enqueue(senPack3);

            //（2076 ）一体化充电高压D[07-D0-20-76-03-76-20-78-5A]
            var senPack2 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack2);

            //（2079） 一体化充电过流D[07-D0-20-79-03-79-20-7B-57]
            var senPack4 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack4);

            //（2109） 一体化放电过流D[07-D0-21-09-03-09-21-0B-71]
            var senPack5 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack5);

            //（2111） 一体化放电过流D[07-D0-21-11-03-11-21-13-6F]
            var senPack6 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack6);

            //(208A)一体化均充总压设置D[07-D0-20-8A-03-8A-20-8C-46]
            var senPack9 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack9);

            //（208C）一体化电池高温设置D[07-D0-20-8C-03-8C-20-8E-44]
            var senPack10 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack10);

            //（209e）一体化电池低温行置D[07-D0-20-9E-03-9E-20-A0-32]
            var senPack12 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack12);

            //（2113）一体化短路保护延时D[07-D0-21-13-03-13-21-15-6D]
            var senPack18 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack18);

            //（208e）均衡压差值D[07-D0-20-8E-03-8E-20-90-42]
            var senPack20 = GetEqualizationParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack20);

            //（208f）进入休眠的压差值D[07-D0-20-8F-03-8F-20-93-3F]
            var senPack21 = ReadSingleHibernateParameter(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack21);

            //(20A0)一体化MOS管温度D[07-D0-20-A0-03-A0-20-A2-30]
            var senPack23 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack23);

            //（20A6）一体化环境温度D[07-D0-20-A6-03-A6-20-A8-14]
            var senPack28 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack28);

            //（20E9）一体化特殊信息D[07-D0-20-E9-03-E9-20-E6-38]
            var senPack49 = GetSpecialPara(BmsInstance.Adr);
            Task.Transfer_Enqueue(senPack49);
        }


        /// <summary>
        /// //（2000）获取协议5间版本号[07-D0-20-00-03-00-05-E6-12]
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            SendPack package = new SendPack();
            // Register 0x00 with an empty payload requests the version information.
            byte addr = 0x00;
            // The empty array sends the request with no payload, so the frame depends only on the
            // device address and register.
            byte[] command = GenCommand(new byte[0], adr, addr);
            package.Command = command;
            package.Cmd = addr;
            return package;

        }

        /// <summary>
        /// //（2001、2002、2003）获取命名规则[07-D0-20-01-03-01-03-21-20][07-D0-20-02-03-02-04-F3-21]
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            // The frame uses only adr and register 0x01 with an empty payload. For a given
            // address, every call yields the same bytes whatever language, protocol type or range
            // is passed.
            SendPack package = new SendPack();
            byte addr = 0x01;
            byte[] command = GenCommand(new byte[0], adr, addr);
            package.Command = command;
            package.Cmd = addr;
            return package;
        }
        /// <summary>
        ///  //（20E9）一体化特殊信息[07-D0-20-E9-03-E9-20-E6-38]
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetSpecialPara(byte adr)
        {
            SendPack package = new SendPack();
            // Register 0xE9 is read with an empty payload. GetParamSetting queues it as its last
            // frame.
            byte addr = 0xE9;
            byte[] command = GenCommand(new byte[0], adr, addr);
            package.Command = command;
            package.Cmd = addr;
            return package;
        }

        /// <summary>
        /// 电池加热设置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override dynamic C_0xFAH(dynamic data)
        {
            SendPack package = new SendPack();
            byte addr = 0xFA;
            // The payload starts with one status byte: 0x01 when the heating status config is on,
            // otherwise 0x00.
            byte[] values = new byte[] { (GlobalMaster.GetSystemConfig("MO_HeatingMO_HeatingStatus").BValue ? (byte)0x01 : (byte)0x00) };
            // Temperatures from the settings are shifted by 273 and scaled by 10 before encoding,
            // e.g. 25 becomes (25+273)*10 = 2980. The byte layout is whatever
            // GlobalMaster.Int2ByteArray produces.
            byte[] valueOpen = GlobalMaster.Int2ByteArray((GlobalMaster.GetSystemConfig("MO_HeatingOpenTemperature").SetValue + 273d) * 10d);
            byte[] valueClose = GlobalMaster.Int2ByteArray((GlobalMaster.GetSystemConfig("MO_HeatingCloseTemperature").SetValue + 273d) * 10d);
            // The wire order is status byte, then open temperature, then close temperature.
            values = values.Concat(valueOpen).Concat(valueClose).ToArray();
            // The address comes from BmsInstance, not from the data argument.
            byte[] command = GenCommand(values, BmsInstance.Adr, addr);
            package.Command = command;
            package.Cmd = addr;
            return package;
        }

        /// <summary>
        /// 电池加热读取
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override dynamic C_0xFBH(dynamic data)
        {
            SendPack package = new SendPack();
            byte addr = 0xFB;
            // Register 0xFB is the read counterpart of 0xFA and is sent with an empty payload.
            byte[] command = GenCommand(new byte[0], BmsInstance.Adr, addr);
            package.Command = command;
            package.Cmd = addr;
            return package;
        }

        /// <summary>
        /// 板子锁定设置
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public SendPack C_0xE8H(BMS Instance)
        {
            // Collects recovery thresholds and limits from the instance's form and config tables
            // into one 0xE8 write frame. Each value becomes a big-endian 16-bit word.
            SendPack package = new SendPack();
            byte cmd = 0xE8;
            // Only bytes 0 to 29 are assigned. Bytes 30 to 33 keep the array default of zero and
            // are still sent as part of the payload.
            byte[] vaules = new byte[34];
            // Voltage slots use the recovery value times 1000, truncated to int, high byte first.
            // For example, "3.5" gives 3500 = 0x0DAC, stored as 0x0D then 0x0C... more precisely
            // 0x0D then 0xAC. The FormCfg1 entries go out in index order 0, 2, 1, 3, which is the
            // slot order on the wire.
            vaules[0] = (byte)((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000) >> 8);
            vaules[1] = (byte)(int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000);
            vaules[2] = (byte)((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000) >> 8);
            vaules[3] = (byte)(int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000);
            vaules[4] = (byte)((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000) >> 8);
            vaules[5] = (byte)(int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000);
            vaules[6] = (byte)((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000) >> 8);
            vaules[7] = (byte)(int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000);
            // These two slots take config values as plain integers with any fraction truncated.
            // For example, "300" becomes 0x01, 0x2C.
            vaules[8] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue) >> 8);
            vaules[9] = (byte)(int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue);
            vaules[10] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue) >> 8);
            vaules[11] = (byte)(int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue);

            // Temperature slots hold (value + 273) * 10. For example, 45 gives 3180 = 0x0C6C and
            // -20 gives 2530. FormCfg2 entries are sent in index order 4, 0, 2, 1, 3, 5, 6.
            vaules[12] = (byte)((int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[13] = (byte)(int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10);
            vaules[14] = (byte)((int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[15] = (byte)(int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10);
            vaules[16] = (byte)((int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[17] = (byte)(int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10);
            vaules[18] = (byte)((int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[19] = (byte)(int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10);
            vaules[20] = (byte)((int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[21] = (byte)(int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10);
            vaules[22] = (byte)((int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[23] = (byte)(int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10);
            vaules[24] = (byte)((int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[25] = (byte)(int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10);
            // The last two words come from the first two configs of BmsCfgs[4]. Across all slots,
            // the byte casts keep only the low 16 bits, so a value above 65535 loses its upper
            // bits. double.Parse throws on a non-numeric string, and nothing here catches it, so
            // no frame is returned.
            vaules[26] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue) >> 8);
            vaules[27] = (byte)(int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue);
            vaules[28] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue) >> 8);
            vaules[29] = (byte)(int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue);

            // The frame is addressed to the given instance rather than to BmsInstance.
            byte[] command = GenCommand(vaules, Instance.Adr, cmd);
            package.Command = command;
            package.Cmd = cmd;
            return package;
        }

        /// <summary>
        /// 里程基翁锁定设置
        /// </summary>
        /// <param name="Instance"></param>
        /// <returns></returns>
        public override SendPack SetMileage(BMS Instance)
        {
            // Builds the same register, payload layout and source fields as C_0xE8H, byte for
            // byte. If the slot layout changes, the two methods must be kept in step.
            SendPack package = new SendPack();
            byte cmd = 0xE8;
            byte[] vaules = new byte[34];
            vaules[0] = (byte)((int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000) >> 8);
            vaules[1] = (byte)(int)(double.Parse(Instance.FormCfg1[0].WarnningRecoveryValue) * 1000);
            vaules[2] = (byte)((int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000) >> 8);
            vaules[3] = (byte)(int)(double.Parse(Instance.FormCfg1[2].WarnningRecoveryValue) * 1000);
            vaules[4] = (byte)((int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000) >> 8);
            vaules[5] = (byte)(int)(double.Parse(Instance.FormCfg1[1].WarnningRecoveryValue) * 1000);
            vaules[6] = (byte)((int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000) >> 8);
            vaules[7] = (byte)(int)(double.Parse(Instance.FormCfg1[3].WarnningRecoveryValue) * 1000);
            vaules[8] = (byte)((int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue) >> 8);
            vaules[9] = (byte)(int)double.Parse(Instance.BmsCfgs[0].Configs[3].NewValue);
            vaules[10] = (byte)((int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue) >> 8);
            vaules[11] = (byte)(int)double.Parse(Instance.BmsCfgs[2].Configs[6].NewValue);
            vaules[12] = (byte)((int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[13] = (byte)(int)((double.Parse(Instance.FormCfg2[4].WarnningRecoveryValue) + 273) * 10);
            vaules[14] = (byte)((int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[15] = (byte)(int)((double.Parse(Instance.FormCfg2[0].WarnningRecoveryValue) + 273) * 10);
            vaules[16] = (byte)((int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[17] = (byte)(int)((double.Parse(Instance.FormCfg2[2].WarnningRecoveryValue) + 273) * 10);
            vaules[18] = (byte)((int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[19] = (byte)(int)((double.Parse(Instance.FormCfg2[1].WarnningRecoveryValue) + 273) * 10);
            vaules[20] = (byte)((int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[21] = (byte)(int)((double.Parse(Instance.FormCfg2[3].WarnningRecoveryValue) + 273) * 10);
            vaules[22] = (byte)((int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[23] = (byte)(int)((double.Parse(Instance.FormCfg2[5].WarnningRecoveryValue) + 273) * 10);
            vaules[24] = (byte)((int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10) >> 8);
            vaules[25] = (byte)(int)((double.Parse(Instance.FormCfg2[6].WarnningRecoveryValue) + 273) * 10);
            vaules[26] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue) >> 8);
            vaules[27] = (byte)(int)double.Parse(Instance.BmsCfgs[4].Configs[0].NewValue);
            vaules[28] = (byte)((int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue) >> 8);
            vaules[29] = (byte)(int)double.Parse(Instance.BmsCfgs[4].Configs[1].NewValue);
            byte[] command = GenCommand(vaules, Instance.Adr, cmd);
            package.Command = command;
            package.Cmd = cmd;
            return package;
        }

        /// <summary>
        /// 获取BMS相关的版本信息
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // This protocol returns no packet for the version request, so callers get null.
            return null;
        }

        /// <summary>
        /// Decodes a pack analog reply into one PACKAnalogData per pack. It returns null when more
        /// than 32 packs are announced or when any field would be read past the end of the data.
        /// </summary>
        public PACKAnalog PACKAnalog(bool isBS, byte[] bytes, bool _isFF, byte adr, int infoLen)
        {
            PACKAnalog packAnalog = new PACKAnalog();
            packAnalog.pkCount = 1;
            // In the FF case, bytes[1] carries the pack count. Otherwise the reply describes
            // exactly one pack. bytes[0] is not read in either case.
            if (_isFF)
            {
                packAnalog.pkCount = bytes[1];
                // A count of 0 is treated as one pack, and counts above 32 are rejected.
                if (packAnalog.pkCount < 1)
                {
                    packAnalog.pkCount = 1;
                }
                else if (packAnalog.pkCount > 32)
                {
                    return null;
                }
            }
            else
            {
                packAnalog.pkCount = 1;
                byte adr2 = bytes[1];
            }
            // Array slots that are never parsed stay null. This happens when infoLen is 4 or less,
            // or when decoding fails partway.
            packAnalog.packs = new PACKData.PACKAnalogData[packAnalog.pkCount];
            // The first two bytes are dropped before decoding. An input shorter than two bytes
            // throws here, or at bytes[1], outside the try block, so the caller sees the exception
            // rather than null.
            byte[] bytonBS = new byte[bytes.Length - 2];
            Array.Copy((Array)bytes, 2, (Array)bytonBS, 0, bytonBS.Length);
            int len = bytonBS.Length / packAnalog.pkCount;
            // index is shared across loop iterations, so pack records are read back to back. Each
            // record's length follows from its own cell and temperature counts.
            int index = 0;
            for (int j = 0; j < packAnalog.pkCount; ++j)
            {
                // Without the FF flag there is only one pack, so the loop runs once and fills slot
                // 0.
                int pid = _isFF ? j : 0;
                // With infoLen of 4 or less, no pack is parsed and every slot of packs stays null.
                if (infoLen <= 4)
                {
                    continue;
                }
                // Any read beyond the buffer throws IndexOutOfRangeException. The catch then
                // discards the whole result, including packs already decoded.
                try
                {
                    // A record starts with a cell count byte, followed by one big-endian 16-bit
                    // voltage per cell. C# evaluates the left operand first, so the high byte is
                    // consumed first. For example, 0x0C, 0xE4 gives 3300. Voltages are stored
                    // unscaled.
                    int batten = (int)bytonBS[index++];
                    packAnalog.packs[pid] = new PACKData.PACKAnalogData();
                    packAnalog.packs[pid].BatteryNum = batten;
                    packAnalog.packs[pid].SingleBatteryVoltages = new double[batten];
                    for (int k = 0; k < batten; ++k)
                    {
                        ushort voltage = (ushort)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                        packAnalog.packs[pid].SingleBatteryVoltages[k] = (double)voltage;
                    }
                    // The temperature count byte is followed by raw 16-bit readings, stored
                    // without any offset or scaling.
                    int temperateNum = (int)bytonBS[index++];
                    packAnalog.packs[pid].TemperatureNum = temperateNum;
                    packAnalog.packs[pid].Temperatures = new ushort[temperateNum];
                    for (int i = 0; i < temperateNum; ++i)
                    {
                        ushort temperate = (ushort)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                        packAnalog.packs[pid].Temperatures[i] = temperate;
                    }
                    // Current is read as a signed 16-bit value, so negative currents decode
                    // correctly. For example, 0xFF, 0x9C gives -100.
                    short current = (short)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                    packAnalog.packs[pid].PackCurrent = current;
                    ushort packAll = (ushort)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                    packAnalog.packs[pid].PackAllVoltage = packAll;
                    // Remaining capacity is scaled by 10, e.g. 0x01, 0xF4 gives 500 and is stored
                    // as 5000.
                    int packRemain = (ushort)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                    packRemain = packRemain * 10;
                    packAnalog.packs[pid].PackRemainingCapacity = packRemain;
                    // One byte between remaining and full capacity is skipped and not stored.
                    ++index;
                    int packfull = (ushort)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                    packfull = packfull * 10;
                    packAnalog.packs[pid].PackFullyCapacity = packfull;
                    ushort cycles = (ushort)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                    packAnalog.packs[pid].Cycles = cycles;
                    // Design capacity is also scaled by 10 but is kept as a double.
                    double design = (double)(((int)bytonBS[index++] << 8) + (int)bytonBS[index++]);
                    design *= 10d;
                    packAnalog.packs[pid].PackDesignCapacity = design;
                    // SOC is optional and read only while a byte remains, then clamped, e.g. 127
                    // becomes 100. The check is against the whole buffer, not a per-pack boundary.
                    // In multi-pack replies, every pack but the last reads SOC and SOH whenever
                    // later bytes exist.
                    if (bytonBS.Count<byte>() >= index + 1)
                    {
                        byte soc = bytonBS[index++];
                        if (soc > 100)
                        {
                            soc = 100;
                        }
                        ushort ssoc = (ushort)soc;
                        packAnalog.packs[pid].SOC = ssoc;
                    }
                    // SOH is taken as the raw byte without clamping. When the buffer ends first,
                    // SOC and SOH keep their defaults.
                    if (bytonBS.Count<byte>() >= index + 1)
                    {
                        double soh = 0d;
                        soh = (double)bytonBS[index++];
                        packAnalog.packs[pid].SOH = soh;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // Slots for packs that were skipped remain null in the returned object.
            return packAnalog;
        }
    }
}
