/*
 * Turns packed device status bytes into readable, localized text. Each method tests a fixed set of
 * bit masks on its input and, for every set bit, appends the matching resource string followed by
 * a comma. It then removes the leftover separators. Bits outside the tested masks are ignored, so
 * a byte with only unlisted bits set reads the same as zero. When no tested bit is set, the result
 * falls back to the localized None entry. All lookups go through ResourceManager.Current, so the
 * output language follows whatever it currently holds.
 */
using LorlaTec.Abstract;
using LorlaTec.Model;
using System;
using System.IO.Ports;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V16:RS485Protocal
    {
        /// <summary>
        /// Decodes the second warning byte and reads only bits 0x08 and 0x01, with 0x08 listed
        /// first. For example, v = 0x09 gives the HostSlave text and then the CHGOC text, joined by
        /// a comma, while v = 0x06 gives None.
        /// </summary>
        private string GetWarning2Str(byte v)
        {
            string result = "";
            if ((v & 0x08) == 0x08)//注 ：主从设备异常
            {
                result += (ResourceManager.Current.GetStringResourceByKey("HostSlave") + ",");//主备机异常
            }
            if ((v & 0x01) == 0x01)
            {
                result += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";//充电过流
            }
            if (!string.IsNullOrEmpty(result))
            {
                // Collapses a doubled separator, which an empty resource lookup would produce, and
                // then drops the trailing comma left by the last label appended.
                result = result.Replace(",,", ",").TrimEnd(',');
            }
            // A byte with none of the tested bits set ends up here, so the method returns the None
            // entry instead of empty text.
            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return result;
        }
        /// <summary>
        /// Decodes the first warning byte from bits 0x80, 0x10, 0x08, 0x04 and 0x02, and bits 0x40,
        /// 0x20 and 0x01 are never read. Labels come out in descending bit order, so v = 0x84 gives
        /// the DSGOC text and then the UVW text.
        /// </summary>
        private string GetWarning1Str(byte v)
        {
            string result = "";
            if ((v & 0x80) == 0x80)
            {
                result += (ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",");
            }
            if ((v & 0x10) == 0x10)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UTW") + ",";//低温告警
            }
            if ((v & 0x08) == 0x08)
            {
                result += (ResourceManager.Current.GetStringResourceByKey("OTW") + ",");
            }
            if ((v & 0x04) == 0x04)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UVW") + ",";//电芯警告
            }
            if ((v & 0x02) == 0x02)
            {
                result += ResourceManager.Current.GetStringResourceByKey("OVW") + ",";//电芯警告
            }
            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            }
            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return result;
        }
        /// <summary>
        /// Decodes the second protection byte from bits 0x20, 0x10, 0x08 and 0x01. For example, v =
        /// 0x21 yields the TripUnit text followed by the CHGOC text.
        /// </summary>
        private string GetProtect2Str(byte v)
        {
            string result = "";
            if ((v & 0x20) == 0x20)
            {
                result += (ResourceManager.Current.GetStringResourceByKey("TripUnit") + ",");
            }
            if ((v & 0x10) == 0x10)
            {
                result += ResourceManager.Current.GetStringResourceByKey("MOSError") + ",";//MOS异常
            }
            if ((v & 0x08) == 0x08)
            {
                result += ResourceManager.Current.GetStringResourceByKey("SystemError") + ",";//系统异常
            }
            if ((v & 0x01) == 0x01)
            {
                result += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";//充电过流保护
            }
            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            }
            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return result;
        }
        /// <summary>
        /// Uses the same bit layout as the first warning byte but maps each bit to a protection
        /// key. For example, v = 0x1E yields the UTP, OTP, UVP and OVP texts in that order.
        /// </summary>
        private string GetProtect1Str(byte v)
        {
            string result = "";
            if ((v & 0x80) == 0x80)
            {
                result += ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";//放电过流；
            }
            if ((v & 0x10) == 0x10)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UTP") + ",";// 低温保护；
            }
            if ((v & 0x08) == 0x08)
            {
                result += ResourceManager.Current.GetStringResourceByKey("OTP") + ",";//高温保护
            }
            if ((v & 0x04) == 0x04)
            {
                result += ResourceManager.Current.GetStringResourceByKey("UVP") + ",";//电芯欠压
            }
            if ((v & 0x02) == 0x02)
            {
                result += ResourceManager.Current.GetStringResourceByKey("OVP") + ",";//电芯过压
            }
            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            }
            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return result;
        }
        /// <summary>
        /// Reads only the high nibble of v2: 0x80 maps to ForbidCHG, 0x40 to ForbidDSG, 0x20 to
        /// CompulsionCHG1 and 0x10 to CompulsionCHG2. Several flags can be listed together, so v2 =
        /// 0xC0 gives both ForbidCHG and ForbidDSG.
        /// </summary>
        private string GetChargeCMDStr(byte v1,byte v2)
        {
            string result = "";
            if ((v2 & 0x80) == 0x80)
            {
                result += (ResourceManager.Current.GetStringResourceByKey("ForbidCHG") + ",");
            }
            if ((v2 & 0x40) == 0x40)
            {
                result += (ResourceManager.Current.GetStringResourceByKey("ForbidDSG") + ",");
            }
            if ((v2 & 0x20) == 0x20)
            {
                result += (ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1") + ",");
            }
            if ((v2 & 0x10) == 0x10)
            {
                result += (ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2") + ",");
            }
            if (!string.IsNullOrEmpty(result))
            {
                result = result.Replace(",,", ",").TrimEnd(',');
            }
            if (result == string.Empty)
            {
                result = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return result;
        }
    }
}
