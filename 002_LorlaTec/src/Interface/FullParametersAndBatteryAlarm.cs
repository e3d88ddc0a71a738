/*
 * Placeholder class with no members beyond an empty default constructor.
 */
using System.Windows;

namespace LorlaTec.Interface
{
    public class FullParametersAndBatteryAlarm
    {
        public FullParametersAndBatteryAlarm()
        {
        }
    }
}
