/*
 * Turns raw status bytes from the device into readable, comma-separated text. Each helper tests
 * fixed bit masks in one byte and appends the localized label for every set bit, in the order the
 * masks are tested. It then strips the trailing comma. All labels come from
 * ResourceManager.Current, so the text follows its current language, and a byte with none of the
 * tested bits set yields the localized "None" text. The helpers share no state and can be called
 * in any order.
 */
namespace LorlaTec.Protocols._485Protocol
{
    using LorlaTec.Abstract;
    using LorlaTec.Model;
    using System;

    public partial class TALREBEX_485_QY_V12 : RS485Protocal
    {
       
        
        #region 系统警告解析函数
        /// <summary>
        /// 告警1字节转化为字符串说明
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetWarning2Str(byte v)
        {
            // Only bits 0x08 and 0x01 are read, so 0x09 yields both labels and 0x06 yields the
            // None text.
            string re = "";
            
            // The order of these tests fixes the order of the output, so HostSlave always comes
            // before CHGOC when both bits are set.
            if ((v & 0x08) == 0x08)
            {
                re += ResourceManager.Current.GetStringResourceByKey("HostSlave") + ",";
            }
            if ((v & 0x01) == 0x01)
            {
                re += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
            }
            


            if (!string.IsNullOrEmpty(re))
            {
                // Each label is appended with its own comma, so a label that comes back empty
                // leaves a doubled comma, which Replace collapses. TrimEnd then removes every
                // trailing comma, turning "A,B," into "A,B".
                re = re.Replace(",,", ",").TrimEnd(',');
            }
            // Reached when no tested bit was set, or when the matched labels trimmed away to
            // nothing.
            if (re == string.Empty)
            {
                re = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return re;
        }
        /// <summary>
        /// 告警1字节转化为字符串说明
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetWarning1Str(byte v)
        {
            string re = "";
            // Masks are tested from the high bit down, and bits 0x40, 0x20 and 0x01 are not read.
            // For example, 0x12 matches 0x10 and 0x02 and yields the UTW text followed by the OVW
            // text.
            if ((v & 0X80) == 0X80)
            {
                re += ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
            }
            if ((v & 0X10) == 0X10)
            {
                re += ResourceManager.Current.GetStringResourceByKey("UTW") + ",";
            }
            if ((v & 0X08) == 0X08)
            {
                re += ResourceManager.Current.GetStringResourceByKey("OTW") + ",";
            }
            if ((v & 0X04) == 0X04)
            {
                re += ResourceManager.Current.GetStringResourceByKey("UVW") + ",";
            }
            if ((v & 0X02) == 0X02)
            {
                re += ResourceManager.Current.GetStringResourceByKey("OVW") + ",";
            }

            if (!string.IsNullOrEmpty(re))
            {
                re = re.Replace(",,", ",").TrimEnd(',');
            }
            if (re == string.Empty)
            {
                re = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return re;
        }


        /// <summary>
        /// 保护1字节转化为字符串说明
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetProtect2Str(byte v)
        {
            string re = "";
            // Bits 0x20, 0x10, 0x08 and 0x01 are read, and 0x01 maps to the same CHGOC key that
            // GetWarning2Str uses. The value 0x21 therefore gives the TripUnit text followed by
            // the CHGOC text.
            if ((v & 0x20) == 0x20)
            {
                re += ResourceManager.Current.GetStringResourceByKey("TripUnit") + ",";
            }
            if ((v & 0x10) == 0x10)
            {
                re += ResourceManager.Current.GetStringResourceByKey("MOSError") + ",";
            }
            if ((v & 0x08) == 0x08)
            {
                re += ResourceManager.Current.GetStringResourceByKey("SystemError") + ",";
            }
            if ((v & 0x01) == 0x01)
            {
                re += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
            }

            
            if (!string.IsNullOrEmpty(re))
            {
                re = re.Replace(",,", ",").TrimEnd(',');
            }
            if (re == string.Empty)
            {
                re = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return re;
        }

        /// <summary>
        /// 保护1字节转化为字符串说明
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetProtect1Str(byte v)
        {
            string re = "";
            // Uses the same masks as GetWarning1Str, but with protection keys (UTP, OTP, UVP, OVP)
            // in place of the warning keys. The exception is 0x80, which maps to DSGOC in both
            // methods.
            if ((v & 0X80) == 0X80)
            {
                re += ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
            }
            if ((v & 0X10) == 0X10)
            {
                re += ResourceManager.Current.GetStringResourceByKey("UTP") + ",";
            }
            if ((v & 0X08) == 0X08)
            {
                re += ResourceManager.Current.GetStringResourceByKey("OTP") + ",";
            }
            if ((v & 0X04) == 0X04)
            {
                re += ResourceManager.Current.GetStringResourceByKey("UVP") + ",";
            }
            if ((v & 0X02) == 0X02)
            {
                re += ResourceManager.Current.GetStringResourceByKey("OVP") + ",";
            }

            if (!string.IsNullOrEmpty(re))
            {
                re = re.Replace(",,", ",").TrimEnd(',');
            }
            if (re == string.Empty)
            {
                re = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return re;
        }
        /// <summary>
        /// 充电命令字节转化为字符串说明
        /// </summary>
        /// <param name="highByte"></param>
        /// <param name="lowByte"></param>
        /// <returns></returns>
        private string GetChargeCMDStr(byte highByte,byte lowByte)
        {
            string re = "";
            // Only the top four bits of the second byte are read; the low nibble of lowByte and
            // all of highByte never affect the result.
            if ((lowByte & 0X80) == 0X80)
            {
                // With lowByte 0xC0, the result is the ForbidCHG text followed by the ForbidDSG
                // text. A value such as 0x0F gives the None text.
                re += ResourceManager.Current.GetStringResourceByKey("ForbidCHG") + ",";
            }
            if ((lowByte & 0X40) == 0X40)
            {
                re += ResourceManager.Current.GetStringResourceByKey("ForbidDSG") + ",";
            }
            
            if ((lowByte & 0X20) == 0X20)
            {
                re += ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1") + ",";
            }
            if ((lowByte & 0X10) == 0X10)
            {
                re += ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2") + ",";
            }

            if (!string.IsNullOrEmpty(re))
            {
                // Applies the same comma cleanup as the other helpers, so several set bits produce
                // one comma-separated list.
                re = re.Replace(",,", ",").TrimEnd(',');
            }
            if (re == string.Empty)
            {
                re = ResourceManager.Current.GetStringResourceByKey("None");
            }

            return re;
        }
        #endregion

    }
}
