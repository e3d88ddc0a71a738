using System;
using System.Windows;
using System.Windows.Controls;

using LorlaTec.Abstract;
using LorlaTec.Model;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// HS PACE协议通讯支持
    /// </summary>
    public partial class TALREBEX_485_QY_V11 : RS485Protocal
    {
        /// <summary>
        /// 获取报警2字符串
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetWarning2Str(byte v)
        {
            // Only bits 3 and 0 are decoded. Any other set bit adds nothing to the result.
            string s = "";
            //位3: 主从机地址冲突告警
            if ((v & 0x08) == 0x08)
            {
                s += ResourceManager.Current.GetStringResourceByKey("HostSlave") + ",";
            }
            //位0: 充电过流告警
            if ((v & 0x01) == 0x01)
            {
                s += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
            }
            // Each set bit adds its text plus a trailing comma. TrimEnd strips the final one, so
            // bits 3 and 0 give "HostSlave,CHGOC" after lookup. Replace collapses a doubled comma
            // that an empty resource value would leave.
            if (!string.IsNullOrEmpty(s))
            {                
                s = s.Replace(",,", ",").TrimEnd(',');
            }
            // Zero, or a byte with only unmapped bits such as 0x06, leaves s empty, so the caller
            // always gets the localized "None" text instead of an empty string.
            if(s==string.Empty)
            {
                s = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return s;
        }

        /// <summary>
        /// 获取报警1字符串
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetWarning1Str(byte v)
        {
            // Only bits 7, 4, 3, 2 and 1 are decoded. Bits 6, 5 and 0 add nothing, and names come
            // out high bit first.
            string s = "";
            //位7：放电过流告警
            if ((v & 0x80) == 0x80)
            {
                s += ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
            }
            //位4: 低温告警
            if ((v & 0x10) == 0x10)
            {
                // Bit 4 looks up its own low-temperature key, "UTW", separate from the bit 2 "UVW"
                // key.
                s += ResourceManager.Current.GetStringResourceByKey("UTW") + ",";
            }
            //位3: 高温告警
            if ((v & 0x08) == 0x08)
            {
                s += ResourceManager.Current.GetStringResourceByKey("OTW") + ",";
            }
            //位2 ：低压告警
            if ((v & 0x04) == 0x04)
            {
                s += ResourceManager.Current.GetStringResourceByKey("UVW") + ",";
            }
            //位1: 高压告警
            if ((v & 0x02) == 0x02)
            {
                s += ResourceManager.Current.GetStringResourceByKey("OVW") + ",";
            }
            if (!string.IsNullOrEmpty(s))
            {                
                s = s.Replace(",,", ",").TrimEnd(',');
            }

            if (s == string.Empty)
            {
                s = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return s;
        }

        /// <summary>
        /// 获取保护2字符串
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetProtect2Str(byte v)
        {
            // Only bits 5, 4, 3 and 0 are decoded, in descending order. The other bits add
            // nothing.
            string s = "";
            //位5：跳闸动作输出
            if ((v & 0x20) == 0x20)
            {
                s += ResourceManager.Current.GetStringResourceByKey("TripUnit") + ",";
            }
            //位4: MOS驱动故障
            if ((v & 0x10) == 0x10)
            {
                s += ResourceManager.Current.GetStringResourceByKey("MOSError") + ",";
            }
            //位3: 系统故障
            if ((v & 0x08) == 0x08)
            {
                s += ResourceManager.Current.GetStringResourceByKey("SystemError") + ",";
            }
            //位0 ：充电过流保护
            if ((v & 0x01) == 0x01)
            {
                s += ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
            }
            if (!string.IsNullOrEmpty(s))
            {                
                s = s.Replace(",,", ",").TrimEnd(',');
            }
            if (s == string.Empty)
            {
                s = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return s;
        }

        /// <summary>
        /// 获取保护1字符串
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string GetProtect1Str(byte v)
        {
            // Only bits 7, 4, 3, 2 and 1 are decoded. Bits 6, 5 and 0 add nothing, and names come
            // out high bit first.
            string s = "";
            //位7 ：放电过流保护
            if ((v & 0x80) == 0x80)
            {
                s += ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
            }
            //位4: 低温保护
            if ((v & 0x10) == 0x10)
            {
                // Bit 4 looks up its own low-temperature key, "UTP", separate from the bit 2 "UVP"
                // key.
                s += ResourceManager.Current.GetStringResourceByKey("UTP") + ",";
            }
            //位3: 高温保护
            if ((v & 0x08) == 0x08)
            {
                s += ResourceManager.Current.GetStringResourceByKey("OTP") + ",";
            }
            //位2 ：低压保护
            if ((v & 0x04) == 0x04)
            {
                s += ResourceManager.Current.GetStringResourceByKey("UVP") + ",";
            }
            //位1: 高压保护
            if ((v & 0x02) == 0x02)
            {
                s += ResourceManager.Current.GetStringResourceByKey("OVP") + ",";
            }
            if (!string.IsNullOrEmpty(s))
            {                
                s = s.Replace(",,", ",").TrimEnd(',');
            }
            if (s == string.Empty)
            {
                s = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return s;
        }

        /// <summary>
        /// 获取充放指令字符串
        /// </summary>
        /// <param name="highByte"></param>
        /// <param name="lowByte"></param>
        /// <returns></returns>
        private string GetChargeCMDStr( byte highByte,byte lowByte)
        {
            // highByte is never read. Bits 15 to 12 of the 16-bit word are taken as bits 7 to 4
            // of lowByte, so lowByte = 0xC0 gives "ForbidCHG,ForbidDSG" before localization. The
            // low nibble of lowByte is ignored.
            string s = "";
            //位15 ：禁止充电
            if ((lowByte & 0x80) == 0x80)
            {
                s += ResourceManager.Current.GetStringResourceByKey("ForbidCHG") + ",";
            }
            //位14: 禁止放电
            if ((lowByte & 0x40) == 0x40)
            {
                s += ResourceManager.Current.GetStringResourceByKey("ForbidDSG") + ",";
            }
            //位13: 强制充电1级
            if ((lowByte & 0x20) == 0x20)
            {
                s += ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1") + ",";
            }
            //位12：强制充电2级
            if ((lowByte & 0x10) == 0x10)
            {
                s += ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2") + ",";
            }
            if (!string.IsNullOrEmpty(s))
            {                
                s = s.Replace(",,", ",").TrimEnd(',');
            }
            // If no command bit is set, the result is the localized "None" text, never an empty
            // string.
            if (s == string.Empty)
            {
                s = ResourceManager.Current.GetStringResourceByKey("None");
            }
            return s;
        }
    }
}
