/*
 * Reuses its parent protocol with its own identifiers, registers with the BMS, and enables the
 * pack-state reset display after monitoring setup.
 */
using LorlaTec.Abstract;
using LorlaTec.Model;

namespace LorlaTec.Protocols._485Protocol
{
    public class BS_PACE_485_BP_V14 : BS_PACE_485_BP_V13
    {
        public BS_PACE_485_BP_V14(BMS bms) : base(bms)
        {
            ProtocolSerial = 0x19;
            ProtocolVersion = 0x14;
            CustomSerial = 0x0;
            StringProtocol = "BS-PACE-485-BP-V1.4";
            // Keeps this instance from being added to the list twice.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            // Set after the base call, so it overrides any value the base assigned.
            BmsInstance.PackStates.ShowReset = true;
        }
    }
}
