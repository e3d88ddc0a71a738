/*
 * Turns status bytes into readable, localized text. Each method tests fixed bit masks on its byte,
 * from the highest tested bit down. For each set bit it appends that bit's resource text and a
 * comma, then strips the extra commas, so labels appear in descending bit order. A byte with none
 * of the tested bits set yields the resource text for "None". Every lookup goes through
 * ResourceManager.Current, so the words come from whichever resource set it serves at call time.
 */
namespace LorlaTec.Protocols._485Protocol
{
    using LorlaTec.Abstract;
    using LorlaTec.Model;
    using System;
    using System.Windows;

    public partial class TALREBEX_485_QY_V10 : RS485Protocal
    {
		/// <summary>
		/// Tests only bits 0x08 and 0x01, and any other set bit adds nothing. For example, 0x09
		/// gives the HostSlave text, a comma, then the CHGOC text, while 0x06 falls through to the
		/// None text.
		/// </summary>
		private string GetWarning2Str(byte v)
        {
            string result = "";

            if ((v & 0x08) == 0x08)
            {
                result += ResourceManager.Current.GetStringResourceByKey("HostSlave") + ",";
            }

            if ((v & 0x01) == 0x01)
            {
                result += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
            }

            if (!string.IsNullOrEmpty(result))
            {
                // The replace collapses doubled commas, which arise only when a looked-up text is
                // empty or itself ends in a comma. The trim then removes the separator left by the
                // last append.
                result = result.Replace(",,", ",").TrimEnd(',');
            };

            // Also catches a result that the trim left empty, such as one set bit whose resource
            // text is empty, so callers never receive an empty string.
            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return result;
        }


        /// <summary>
        /// Tests 0x80, 0x10, 0x08, 0x04 and 0x02, while bits 0x40, 0x20 and 0x01 are ignored. For
        /// example, 0x0A matches 0x08 and 0x02, giving the OTW text, a comma, then the OVW text.
        /// </summary>
        private string GetWarning1Str(byte v)
        {
            string result = "";
            if ((v & 0x80) == 0x80)
            {
                result += ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
            }

            if ((v & 0x10) == 0x10)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UTW") + ",";
            }

            if ((v & 0x08) == 0x08)
            {
                result += ResourceManager.Current.GetStringResourceByKey("OTW") + ",";
            }

            if ((v & 0x04) == 0x04)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UVW") + ",";
            }

            if ((v & 0x02) == 0x02)
            {
                result += ResourceManager.Current.GetStringResourceByKey("OVW") + ",";
            }

            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            };

            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return result;
        }

        /// <summary>
        /// Tests 0x20, 0x10, 0x08 and 0x01 in that order. For example, 0x21 gives the TripUnit text
        /// followed by the CHGOC text, and 0x06 gives the None text.
        /// </summary>
        private string GetProtect2Str(byte v)
        {
            string result = "";

            if ((v & 0x20) == 0x20)
            {
                result += ResourceManager.Current.GetStringResourceByKey("TripUnit") + ",";
            }
            if ((v & 0x10) == 0x10)
            {
                result += ResourceManager.Current.GetStringResourceByKey("MOSError") + ",";
            }
            if ((v & 0x08) == 0x08)
            {
                result += ResourceManager.Current.GetStringResourceByKey("SystemError") + ",";
            }
            if ((v & 0x01) == 0x01)
            {
                result += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
            }

            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            };

            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return result;
        }

        /// <summary>
        /// Uses the same masks as GetWarning1Str but maps them to the protection keys. For example,
        /// 0x90 gives the DSGOC text followed by the UTP text.
        /// </summary>
        private string GetProtect1Str(byte v)
        {

            string result = "";
            if ((v & 0x80) == 0x80)
            {
                result += ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
            }

            if ((v & 0x10) == 0x10)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UTP") + ",";
            }

            if ((v & 0x08) == 0x08)
            {
                result += ResourceManager.Current.GetStringResourceByKey("OTP") + ",";
            }

            if ((v & 0x04) == 0x04)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UVP") + ",";
            }

            if ((v & 0x02) == 0x02)
            {
                result += ResourceManager.Current.GetStringResourceByKey("OVP") + ",";
            }

            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            };

            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return result;
        }

        /// <summary>
        /// Tests only the upper four bits of v2, so a v2 of 0x0F yields the None text. For example,
        /// v2 = 0xC0 gives the ForbidCHG text followed by the ForbidDSG text.
        /// </summary>
        private string GetChargeCMDStr(byte v1, byte v2)
        {
            string result = "";
            if ((v2 & 0x80) == 0x80)
            {
                result += ResourceManager.Current.GetStringResourceByKey("ForbidCHG") + ",";
            }

            if ((v2 & 0x40) == 0x40)
            {
                result += ResourceManager.Current.GetStringResourceByKey("ForbidDSG") + ",";
            }

            if ((v2 & 0x20) == 0x20)
            {
                result += ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1") + ",";
            }

            if ((v2 & 0x10) == 0x10)
            {
                result += ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2") + ",";
            }

            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            };

            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return result;
        }
    }
}
