/*
 * Builds RS232 request packets for a set of test-mode queries and one setting. Each packet is a
 * one-byte code from 0xEA to 0xEF, plus optional data, passed to the base GenCommand with the
 * target address and a command byte of 0xFF. The public overrides only forward to private
 * builders, so SendPack.Cmd is 0xFF for every packet built here, and
 * GetPaceSoftwareVersionInformation returns null instead. The EC and ED builders append the
 * RandomChar field to their code; EC then resets it to empty, while ED leaves it as is. A static
 * helper maps a six-byte input to six bytes by pairwise sums or differences folded into a fixed
 * range.
 */
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using System;
using System.Collections.Generic;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// V1.0 RS232协议
    /// </summary>
    public partial class BS_PACE_RS232_BP_FD_V10 : RS232Protocal
    {
        #region Get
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

        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            // No packet is built for this request, so callers must handle a null result.
            return null;
        }
        public override SendPack GetMCUInfo(byte adr)
        {
            return GetTestMode_EA(adr);
        }
        SendPack GetTestMode_EA(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            // The code byte is the whole payload; the address and command byte are supplied
            // separately to GenCommand.
            var cmds = base.GenCommand(new byte[] { 0xEA }, adr, cmd);
            sendPack.Command = cmds;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        SendPack GetTestMode_EB(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            var cmds = base.GenCommand(new byte[] { 0xEB }, adr, cmd);
            sendPack.Command = cmds;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        SendPack GetTestMode_EC(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            // The payload is 0xEC followed by every byte of RandomChar. If RandomChar
            // is empty, only 0xEC is sent.
            var _cmd = new byte[RandomChar.Length + 1];
            _cmd[0] = 0xEC;
            Array.Copy(RandomChar, 0, _cmd, 1, RandomChar.Length);
            var cmds = base.GenCommand(_cmd, adr, cmd);
            // After this reset, a later EC or ED request sends only its code byte unless
            // RandomChar is filled again.
            RandomChar = new byte[0];
            sendPack.Command = cmds;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        SendPack GetTestMode_ED(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            // Unlike the EC builder, RandomChar is not cleared afterward, so repeated ED requests
            // resend the same appended bytes.
            var _cmd = new byte[RandomChar.Length + 1];
            _cmd[0] = 0xEd;
            Array.Copy(RandomChar, 0, _cmd, 1, RandomChar.Length);
            var cmds = base.GenCommand(_cmd, adr, cmd);
            sendPack.Command = cmds;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        SendPack SetTestMode_EE(BMS bms)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            // CommunicationAntiTheftThreshold is written high byte first and truncated to 16 bits.
            // For example, 0x1234 is sent as 0x12, 0x34. The address comes from the bms argument.
            byte[] buff = new byte[] { 0xEE, (byte)((int)CommunicationAntiTheftThreshold >> 8), (byte)(CommunicationAntiTheftThreshold)};
            var cmds = base.GenCommand(buff, bms.Adr, cmd);
            sendPack.Command = cmds;
            sendPack.Cmd = cmd;
            return sendPack;
        }

        SendPack GetTestMode_EF(byte adr)
        {
            SendPack sendPack = new SendPack();
            byte cmd = 0xFF;
            var _cmd = new byte[] { 0xEF };
            var cmds = base.GenCommand(_cmd, adr, cmd);
            sendPack.Command = cmds;
            sendPack.Cmd = cmd;
            return sendPack;
        }
        #endregion

        /// <summary>
        /// Returns null for inputs shorter than six bytes; otherwise it reads only the first six
        /// bytes and returns exactly six.
        /// </summary>
        static List<byte> Jiami(byte[] mingma)
        {
            if (mingma.Length < 6)
            {
                return null;
            }

            int firstWight = mingma[2] % 3;//第三位余数                       
            // A zero remainder is replaced, so both weights end up between 1 and 3.
            if (firstWight == 0)
            {
                firstWight = 3;
            }


            int secondWight = mingma[5] % 4;//第六位余数
            if (secondWight == 0)
            {
                secondWight = 2;
            }

            List<byte> coefficients = new List<byte>();

            // Each position pairs with the one a weight further on; a partner index above 5 has 5
            // subtracted.
            for (int i = 0; i < 6; i++)
            {
                byte siArr = 0;
                // Because secondWight is 1 to 3, this difference case applies to exactly one of
                // positions 2, 3 or 4. For example, mingma[5] = 8 gives secondWight 2, so position
                // 3 becomes |mingma[3] - mingma[5]|.
                if (secondWight + 1 == i)
                {
                    siArr = (byte)Math.Abs(mingma[i] - mingma[i + secondWight > 5 ? i + secondWight - 5 : i + secondWight]);
                }
                else
                {


                    // Odd positions use secondWight to find their partner, even positions use
                    // firstWight, and the byte cast keeps a sum modulo 256.
                    if (i % 2 != 0)
                    {
                        siArr = (byte)(mingma[i] + mingma[i + secondWight > 5 ? i + secondWight - 5 : i + secondWight]);
                    }
                    else
                    {
                        siArr = (byte)(mingma[i] + mingma[i + firstWight > 5 ? i + firstWight - 5 : i + firstWight]);
                    }
                }

                // Values up to 35 are raised by 48 and values above 125 are lowered by 90. For
                // example, 10 becomes 58 and 200 becomes 110, while 36 to 125 pass through
                // unchanged.
                if (siArr <= 35)
                {
                    siArr = (byte)(siArr + 48);
                }
                else if (siArr > 125)
                {
                    siArr = (byte)(siArr - 90);
                }

                coefficients.Add(siArr);
            }
            return coefficients;
        }

    }
}
