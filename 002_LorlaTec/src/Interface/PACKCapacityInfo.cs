/*
 * Placeholder class for pack capacity info with only an empty constructor.
 */
using System.Windows;

namespace LorlaTec.Interface
{
    public class PACKCapacityInfo
    {
        public PACKCapacityInfo()
        {
        }
    }
}
