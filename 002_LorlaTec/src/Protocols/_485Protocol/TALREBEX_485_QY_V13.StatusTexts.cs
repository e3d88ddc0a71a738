/*
 * Turns raw status bytes from the device into readable, localized text for display. Each method
 * tests fixed bits of its byte, appends the resource text for each set bit followed by a comma,
 * then tidies the commas and falls back to the "None" text when nothing matched. Every method
 * reads only its arguments and the shared resource lookup, so the methods can be called in any
 * order.
 */
using System;
using LorlaTec.Abstract;
using LorlaTec.Model;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V13 : RS485Protocal
    {

        /// <summary>
        /// Only bit 3 and bit 0 are tested, so v = 0x09 yields the "HostSlave" text and then the
        /// "CHGOC" text, joined by a comma, while v = 0x06 yields the "None" text.
        /// </summary>
        private string GetWarning2Str(byte v)
        {
            string str = "";
            if ((v & (1 << 3)) == (1 << 3))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("HostSlave")},";
            }
            if ((v & 1) == 1)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CHGOC")},";
            }
            if (!string.IsNullOrEmpty(str))
            {
                // Collapses doubled commas, which appear when a looked-up text is empty, and drops
                // the trailing comma left by the last append.
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            // Also reached when every matched text was empty, because the cleanup above reduces
            // ",," first to "," and then to an empty string.
            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }


        /// <summary>
        /// Texts appear from the highest tested bit down, so v = 0x8C (bits 7, 3 and 2) gives the
        /// "DSGOC", "OTW" and "UVW" texts in that order. Bits 6, 5 and 0 are not tested.
        /// </summary>
        private string GetWarning1Str(byte v)
        {
            string str = "";
            if ((v & 128) == 128)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("DSGOC")},";
            }

            // Bit 4 looks up the low-temperature key "UTW", bit 2 the under-voltage key "UVW".
            if ((v & (1 << 4)) == (1 << 4))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UTW")},";
            }

            if ((v & (1 << 3)) == (1 << 3))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OTW")},";
            }

            if ((v & (1 << 2)) == (1 << 2))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UVW")},";
            }

            if ((v & (1 << 1)) == (1 << 1))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OVW")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }

        /// <summary>
        /// Tests bits 5, 4, 3 and 0 in that order, so v = 0x21 gives the "TripUnit" text followed
        /// by the "CHGOC" text.
        /// </summary>
        private string GetProtect2Str(byte v)
        {
            string str = "";
            if ((v & (1 << 5)) == (1 << 5))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("TripUnit")},";
            }

            if ((v & (1 << 4)) == (1 << 4))
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("MOSError")},";
            }

            if ((v & (1 << 3)) == 1 << 3)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("SystemError")},";
            }

            if ((v & 1) == 1)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CHGOC")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }

        /// <summary>
        /// Uses the same bit positions as GetWarning1Str (7, 4, 3, 2 and 1), with protection keys
        /// in place of warning keys. For example, v = 0x02 gives only the "OVP" text.
        /// </summary>
        private string GetProtect1Str(byte v)
        {
            string str = "";
            if ((v & 128) == 128)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("DSGOC")},";
            }

            if ((v & (1 << 4)) == 1 << 4)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UTP")},";
            }

            if ((v & (1 << 3)) == 1 << 3)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OTP")},";
            }

            if ((v & (1 << 2)) == 1 << 2)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("UVP")},";
            }

            // Mask 2 is bit 1, the same bit as the 1 << 1 test in GetWarning1Str.
            if ((v & 2) == 2)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("OVP")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }

        /// <summary>
        /// The text is built from bits 7 to 4 of v2, highest first, so v2 = 0xC0 gives the
        /// "ForbidCHG" and "ForbidDSG" texts, and v2 = 0x0F gives the "None" text.
        /// </summary>
        private string GetChargeCMDStr(byte v1, byte v2)
        {
            string str = "";
            if ((v2 & 128) == 128)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("ForbidCHG")},";
            }

            if ((v2 & 64) == 64)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("ForbidDSG")},";
            }

            if ((v2 & (1 << 5)) == 1 << 5)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1")},";
            }

            if ((v2 & (1 << 4)) == 1 << 4)
            {
                str += $"{ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2")},";
            }

            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace(",,", ",").TrimEnd(',');
            }

            if (str == string.Empty)
            {
                str = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return str;
        }
    }
}
