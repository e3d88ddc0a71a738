/*
 * Class with two private byte array fields and an empty default constructor.
 */
using System.Windows;

namespace LorlaTec.Interface
{
    public class ProductInformation
    {
        private byte[] bmsInformation;

        private byte[] packInformation;

        public ProductInformation()
        {
        }
    }
}
