/*
 * Placeholder class for hibernate settings; it has only an empty constructor.
 */
using System.Windows;

namespace LorlaTec.Interface
{
    public class HibernateParameters
    {
        public HibernateParameters()
        {
        }
    }
}
