/*
 * Builds CAN initialisation settings from a baud-rate index and opens the CAN device through
 * CANHelper, turning any exception into an error status. The two steps are independent here: Open
 * neither reads GetInitConfig's result nor sets isConnect.
 */
using LorlaTec.Common;
using LorlaTec.Enums;
using System;

namespace LorlaTec.Model
{
    public class ECAN
    {
        /// <summary>
        /// Starts false and is not changed by any code in this class.
        /// </summary>
        public bool isConnect = default;
        /// <summary>
        /// Chooses the timing pair in GetInitConfig; only the values 0 through 10 have a case.
        /// </summary>
        public int Can_BaudrateIndex;
        public InitConfig GetInitConfig()
        {
            // The acceptance code, mask and filter are the same for every index; only Timing0 and
            // Timing1 depend on the index.
            InitConfig transmitSetting = new InitConfig
            {
                AccCode = 0,
                AccMask = 0xffffff,
                Filter = 0
            };
            // An index outside 0 to 10, such as -1 or 11, matches no case and raises no error,
            // leaving Timing0 and Timing1 as the new InitConfig had them.
            switch (Can_BaudrateIndex)
            {
                case 0:
                    {
                        transmitSetting.Timing0 = 0x09;
                        transmitSetting.Timing1 = 0x1c;
                        break;
                    }
                case 1:
                    {
                        transmitSetting.Timing0 = 0x83;
                        transmitSetting.Timing1 = 0xff;
                        break;
                    }
                case 2:
                    {
                        transmitSetting.Timing0 = 0x04;
                        transmitSetting.Timing1 = 0x1c;
                        break;
                    }
                case 3:
                    {
                        transmitSetting.Timing0 = 0x03;
                        transmitSetting.Timing1 = 0x1c;
                        break;
                    }
                case 4:
                    {
                        transmitSetting.Timing0 = 0x81;
                        transmitSetting.Timing1 = 0xfa;
                        break;
                    }
                case 5:
                    {
                        transmitSetting.Timing0 = 0x01;
                        transmitSetting.Timing1 = 0x1c;
                        break;
                    }
                case 6:
                    {
                        transmitSetting.Timing0 = 0x80;
                        transmitSetting.Timing1 = 0xfa;
                        break;
                    }
                case 7:
                    {
                        transmitSetting.Timing0 = 0x00;
                        transmitSetting.Timing1 = 0x1c;
                        break;
                    }
                case 8:
                    {
                        transmitSetting.Timing0 = 0x80;
                        transmitSetting.Timing1 = 0xb6;
                        break;
                    }
                case 9:
                    {
                        transmitSetting.Timing0 = 0x00;
                        transmitSetting.Timing1 = 0x16;
                        break;
                    }
                case 10:
                    {
                        transmitSetting.Timing0 = 0x00;
                        transmitSetting.Timing1 = 0x14;
                        break;
                    }
            }
            // Mode is set after the switch, so every index gets the same value.
            transmitSetting.Mode = 0;
            return transmitSetting;
        }

        public ECANStatus Open()
        {
            try
            {
               // The arguments are constants, so every call opens with the same values whatever
               // the fields hold.
               return CANHelper.OpenDevice(1, 0, 0);
            }
            catch (Exception)
            {
                // Any exception from the helper is swallowed and reported only as StatusErr, so
                // its details never reach the caller.
                return ECANStatus.StatusErr;                
            }
        }
    }
}
