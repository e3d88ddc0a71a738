/*
 * Lists one CAN protocol; its Description holds the hyphenated display name.
 */
using System.ComponentModel;

namespace LorlaTec.Protocols
{
    public enum CANProtocalTypeEnum
    {
        [Description("PACE-CAN-TY")]
        PACE_CAN_TY
    }
}
