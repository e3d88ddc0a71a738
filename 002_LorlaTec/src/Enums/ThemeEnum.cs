/*
 * UI theme choices; each Description holds the Chinese display name, and Normal is 0.
 */
using System.ComponentModel;

namespace LorlaTec.Enums
{
    public enum ThemeEnum
    {
        [Description("标准主题")]
        Normal,
        [Description("维能主题")]
        SyleRo,
        [Description("莫拉主题")]
        ObmeTra,
        [Description("阿瑞斯主题")]
        Ars
    }
}
