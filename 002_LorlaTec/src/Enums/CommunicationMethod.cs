/*
 * Two ways data is obtained, waiting for it or requesting it; PassiveReception is 0.
 */
using System.ComponentModel;

namespace LorlaTec.Enums
{
    public enum CommunicationMethod
    {
        /// <summary>
        /// 被动接收
        /// </summary>
        [Description("被动接收")]
        PassiveReception,
        /// <summary>
        ///主动请求
        /// </summary>
        [Description("主动请求")]
        ActiveRequest

    }
}
