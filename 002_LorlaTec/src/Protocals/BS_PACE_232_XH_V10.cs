/*
 * Builds the command packets this RS232 protocol variant sends to a BMS. SetParamSetting and
 * GetParamSetting each queue fifteen parameter packets, one per register from 0xE0 to 0xF2, on the
 * TaskManager. Several base-class queries are answered with single packets under command 0xFF,
 * picked by a sub-command byte. GenCommand frames every packet from a payload, the device address
 * and a command byte, and SendPack keeps the frame along with the command. RandomChar is state
 * shared between calls: the 0xEC and 0xED requests both append it, but only 0xEC clears it. Jiami
 * turns six input bytes into six output bytes.
 */
using System;
using System.Collections.Generic;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_XH_V10 : RS232Protocal
    {
        /// <summary>
        /// Sets the status text to the localized "Writing" with a count of 0 of 15. It then builds
        /// one write packet per protection group from the values held in BMSInstance and enqueues
        /// them in register order. The fifteen packets match the 15 in the status text, so adding
        /// or removing a group should change both.
        /// </summary>
        public override void SetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            #region 写0xE0单体过充保护参数  0*
            var Pack1 = SetSingleOverChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack1);
            #endregion
            #region 写0xE1单体过放电保护参数 1*
            var Pack2 = SetSingleOverDisChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack2);
            #endregion
            #region 写0xE2总压过充保护参数 2*
            var Pack3 = SetTotalOverChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack3);
            #endregion
            #region 写0xE3总压过放保护参数 3*
            var Pack4 = SetTotalOverDisChargeParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack4);
            #endregion
            #region 写0xE4充电过流保护参数 4*
            var Pack5 = SetChargeOverCurrentParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack5);
            #endregion
            #region 写0xE5放电过流保护1参数 5*
            var Pack6 = SetDisChargeOverCurrent1Parameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack6);
            #endregion
            #region 写0xE6放电过流保护2参数 6*
            var Pack7 = SetDisChargeOverCurrent2Parameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack7);
            #endregion
            #region 写0xE9满充参数及电池报警参数 7*
            var Pack8 = SetFullParametersAndBatteryAlarm(BMSInstance);
            taskManager.Transfer_Enqueue(Pack8);
            #endregion
            #region 写0xEA电池高温保护参数 8*
            var Pack9 = SetBatteryHighTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack9);
            #endregion
            #region 写0xEB电池低温保护参数 9*
            var Pack10 = SetBatteryLowTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack10);
            #endregion
            #region 写0xEE短路保护延迟参数 10*
            var Pack11 = SetShortCircuitDelayParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack11);
            #endregion
            #region 写0xEF均衡开启参数 11*
            var Pack12 = SetEqualizationParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack12);
            #endregion
            #region 写0xF0单体击仓余量 12*
            var Pack13 = SetSingleHibernateParameter(BMSInstance);
            taskManager.Transfer_Enqueue(Pack13);
            #endregion 
            #region 写0xF1 MOSFET高温保护 13*
            var Pack14 = SetMOSFETHighTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack14);
            #endregion 
            #region 写0xF2 环境温度保护 14*
            var Pack15 = SetAmbientTemperatureParameters(BMSInstance);
            taskManager.Transfer_Enqueue(Pack15);
            #endregion
        }

        /// <summary>
        /// This is the read counterpart of SetParamSetting. Each packet needs only BMSInstance.Adr,
        /// not the stored values, and the status text again counts against 15.
        /// </summary>
        public override void GetParamSetting()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            #region 读0xE0单体过充保护参数  0*
            SendPack Pack1 = ReadSingleOverChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack1);
            #endregion
            #region 读0xE1单体过放电保护参数 1*
            var Pack2 = ReadSingleOverDisChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack2);
            #endregion
            #region 读0xE3总压过放保护参数 3*
            // This region comes before the 0xE2 region, so the total over-discharge read is queued
            // third and the total over-charge read fourth, unlike the write order.
            var Pack4 = ReadTotalOverDisChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack4);
            #endregion
            #region 读0xE2总压过充保护参数 2*
            var Pack3 = ReadTotalOverChargeParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack3);
            #endregion
            #region 读0xE4充电过流保护参数 4*
            var Pack5 = ReadChargeOverCurrentParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack5);
            #endregion
            #region 读0xE5放电过流保护1参数 5*
            var Pack6 = ReadDisChargeOverCurrent1Parameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack6);
            #endregion
            #region 读0xE6放电过流保护2参数 6*
            var Pack7 = ReadDisChargeOverCurrent2Parameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack7);
            #endregion
            #region 读0xE9满充参数及电池报警参数 7*
            var Pack8 = ReadFullParametersAndBatteryAlarm(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack8);
            #endregion
            #region 读0xEA电池高温保护参数 8*
            var Pack9 = ReadBatteryHighTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack9);
            #endregion
            #region 读0xEB电池低温保护参数 9*
            var Pack10 = ReadBatteryLowTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack10);
            #endregion
            #region 读0xEE短路保护延迟参数 10*
            var Pack11 = ReadShortCircuitDelayParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack11);
            #endregion
            #region 读0xEF均衡开启参数 11*
            var Pack12 = GetEqualizationParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack12);
            #endregion
            #region 读0xF0单体击仓余量 12*
            var Pack13 = ReadSingleHibernateParameter(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack13);
            #endregion 
            #region 读0xF1 MOSFET高温保护 13*
            var Pack14 = ReadMOSFETHighTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack14);
            #endregion 
            #region 读0xF2 环境温度保护 14*
            var Pack15 = ReadAmbientTemperatureParameters(BMSInstance.Adr);
            taskManager.Transfer_Enqueue(Pack15);
            #endregion

        }

        public override SendPack GetProtocolSerials(byte adr)
        {
            // The payload is empty and the command is 0x00, so the frame carries only the address
            // and the command byte.
            SendPack m_Pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            m_Pack.Command = command;
            m_Pack.Cmd = cmd;
            return m_Pack;
        }


        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            // Builds the same packet as GetProtocolSerials; language, protocolType, start and end
            // do not affect it.
            SendPack m_Pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            m_Pack.Command = command;
            m_Pack.Cmd = cmd;
            return m_Pack;
        }

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // No packet is built for this query, and callers receive null.
            return null;
        }

        /// <summary>
        /// Base-class hooks map onto 0xFF sub-commands: satellite count sends 0xEF, SetMileage
        /// 0xEE, GetMileage 0xED, GetCloudKey 0xEC, small-current calibration 0xEB and MCU info
        /// 0xEA.
        /// </summary>
        public override SendPack GetSatelliteNumOfBoard(byte adr)
        {
            return GetTestMode_EF(adr);
        }

        public override SendPack SetMileage(BMS bms)
        {
            return SetTestMode_EE(bms);
        }

        public override SendPack GetMileage(byte adr)
        {
            return GetTestMode_ED(adr);
        }

        public override SendPack GetCloudKey(byte adr)
        {
            return GetTestMode_EC(adr);
        }

        public override SendPack GetCalibrateSmallCurrent(byte adr)
        {
            return GetTestMode_EB(adr);
        }

        public override SendPack GetMCUInfo(byte adr)
        {
            return GetTestMode_EA(adr);
        }


        /// <summary>
        /// The payload is the single sub-command byte under command 255 (0xFF). The 0xEB and 0xEF
        /// builders differ from this one only in that byte.
        /// </summary>
        private SendPack GetTestMode_EA(byte adr)
        {
            var sendPack = new SendPack();
            byte cmd = 255;
            byte[] command = GenCommand(new byte[] { 0xEA }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        private SendPack GetTestMode_EB(byte adr)
        {
            var sendPack = new SendPack();
            byte cmd = 255;
            byte[] command = GenCommand(new byte[] { 0xEB }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        private SendPack GetTestMode_EC(byte adr)
        {
            var sendPack = new SendPack();
            byte cmd = 255;
            // The payload is 0xEC followed by every byte of RandomChar, so a 4-byte RandomChar
            // gives a 5-byte payload. RandomChar must be non-null because its Length is read.
            byte[] com = new byte[RandomChar.Length + 1];
            com[0] = 0xEC;
            Array.Copy(RandomChar, 0, com, 1, RandomChar.Length);
            byte[] command = GenCommand(com, adr, cmd);
            // RandomChar is cleared after the frame is built, so this packet keeps its bytes. The
            // next 0xEC or 0xED call then sends only the sub-command byte unless RandomChar is
            // filled again.
            RandomChar = new byte[0];
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        private SendPack GetTestMode_ED(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 255;
            // Same layout as the 0xEC request, but RandomChar is left as it is, so repeated 0xED
            // requests resend the same bytes.
            byte[] com = new byte[RandomChar.Length + 1];
            com[0] = 0xED;
            Array.Copy(RandomChar, 0, com, 1, RandomChar.Length);
            byte[] command = GenCommand(com, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        private SendPack SetTestMode_EE(BMS bms)
        {
            SendPack m_Pack = new SendPack();
            byte CMD_VarIstruzione = 255;//0xFF.共通指令
            // CommunicationAntiTheftThreshold is sent high byte first. For example, 1000 becomes 0x03,
            // 0xE8. Only the low 16 bits are transmitted.
            byte[] bdata = { 0xEE, (byte)((int)CommunicationAntiTheftThreshold >> 8), (byte)(CommunicationAntiTheftThreshold) };
            // The address comes from the bms argument, while the threshold is the one the last
            // 0xEF reply gave.
            byte[] command = GenCommand(bdata, bms.Adr, CMD_VarIstruzione);
            m_Pack.Command = command;
            m_Pack.Cmd = CMD_VarIstruzione;
            return m_Pack;
        }
        private SendPack GetTestMode_EF(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 255;
            byte[] command = GenCommand(new byte[] { 0xEF }, adr, cmd);
            sendPack.Command = command;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        /// <summary>
        /// Reads only the first six bytes of mingma and returns six bytes. Fewer than six gives
        /// null, and any bytes past the sixth are ignored.
        /// </summary>
        internal static List<byte> Jiami(byte[] mingma)
        {
            if (mingma.Length < 6)
            {
                return null;
            }
            // a ends up in 1..3 because a remainder of 0 becomes 3; b ends up in 1..3 because a
            // remainder of 0 becomes 2. These are the offsets used to pick each byte's partner.
            int a = mingma[2] % 3;
            if (a == 0)
            {
                a = 3;
            }
            int b = mingma[5] % 4;
            if (b == 0)
            {
                b = 2;
            }
            List<byte> result = new List<byte>();
            for (int i = 0; i < 6; i++)
            {
                byte temp1 = 0;
                // Position b+1 (2, 3 or 4) takes the absolute difference with the byte b places
                // ahead. Other odd positions add the byte b ahead, and even positions add the byte
                // a ahead. A partner index above 5 wraps by subtracting 5, so 6 becomes 1, 7
                // becomes 2 and 8 becomes 3; index 0 is never a partner.
                if (b + 1 == i)
                {
                    temp1 = (byte)Math.Abs(mingma[i] - mingma[i + b > 5 ? i + b - 5 : i + b]);
                }
                else if (i % 2 != 0)
                {
                    // Two bytes can add up to 510, and the byte cast keeps the low 8 bits, so
                    // 200+100=300 becomes 44.
                    temp1 = (byte)(mingma[i] + mingma[i + b > 5 ? i + b - 5 : i + b]);
                }
                else
                {
                    temp1 = (byte)(mingma[i] + mingma[i + a > 5 ? i + a - 5 : i + a]);
                }
                // Values up to 35 rise by 48 and values above 125 drop by 90, while 36..125 stay
                // unchanged. For example 20 becomes 68 and 200 becomes 110; 255 becomes 165.
                if (temp1 <= 35)
                {
                    temp1 += 48;
                }
                else if (temp1 > 125)
                {
                    temp1 -= 90;
                }
                result.Add(temp1);
            }
            // Worked example: {10,20,30,40,50,60} gives a=3 and b=2. Position 0 is 10+40=50, 1 is
            // 20+40=60, 2 is 30+60=90, 3 is |40-60|=20 lifted to 68, 4 is 50+30=80 and 5 is
            // 60+30=90, so the result is {50,60,90,68,80,90}.
            return result;
        }
    }
}
