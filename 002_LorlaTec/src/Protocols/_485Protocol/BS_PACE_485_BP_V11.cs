/*
 * Defines a protocol variant that keeps the inherited behaviour, sets its own serial and version
 * numbers, and registers itself with the BMS.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using System;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// 继承 V10 协议
    /// </summary>
    public class BS_PACE_485_BP_V11 : BS_PACE_485_BP_V10
    {
        public BS_PACE_485_BP_V11(BMS bms) : base(bms)
        {
            // The base constructor runs first, so these values replace any it assigned.
            ProtocolSerial = 25;
            ProtocolVersion = 17;
            CustomSerial = 0;
            // Skips adding when the list already holds an equal entry, avoiding duplicate
            // registration.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }
    }
}
