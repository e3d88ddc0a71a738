/*
 * Declares eleven empty classes, one per protection category: single and total overcharge and
 * overdischarge, charge over-current, two discharge over-current levels, and battery high, battery
 * low, MOSFET and ambient temperature.
 */
using System.Windows;

namespace LorlaTec.Interface
{
    public class SingleOverchargePara
    {
       
    }

    public class SingleOverdischargePara
    {
        
    }

    public class TotalOverchargePara
    {
        
    }

    public class TotalOverdischargePara
    {
       
    }

    public class ChargeOverCurrentPara
    {
       
    }

    public class DisChargeOverCurrent1Para
    {
        
    }

    public class DisChargeOverCurrent2Para
    {
       
    }

    public class BatteryHighTemperaturePara
    {
       
    }

    public class BatteryLowTemperaturePara
    {
      
    }

    public class MOSFETHighTemperaturePara
    {
       
    }

    public class AmbientTemperaturePara
    {
       
    }
}
