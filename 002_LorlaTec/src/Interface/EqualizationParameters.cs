/*
 * Placeholder class for equalization parameters with only an empty constructor.
 */
using System.Windows;

namespace LorlaTec.Interface
{
    public class EqualizationParameters
    {
        public EqualizationParameters()
        {
        }
    }
}
