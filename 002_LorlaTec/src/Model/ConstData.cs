/*
 * Defines fixed choices for the app: theme options whose Description attributes hold Chinese
 * display names, run states counted from INIT = 0, and three user roles.
 */
using System.ComponentModel;

namespace LorlaTec.Model
{
    public enum ThemeEnum
    {
        [Description("标准主题")]
        Normal,
        [Description("星河主题")]
        SyleRo,
        [Description("远山主题")]
        ObmeTra,
        [Description("青石主题")]
        Ars,

    }

    /// <summary>
    ///  运行状态
    /// </summary>
    public enum RunStatusEnum
    {
        //准备
        INIT = 0,

        RUNNING,//运行正常
        BREAK,//运行中断,调试界面使用
        Fail, //运行失败
        Try, //运行重试
    }

    public enum RoleEnum
    {
        User,
        Operator,
        Administrator
    }
}
