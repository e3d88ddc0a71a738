/*
 * Holds two counts as public fields, set by the constructor and writable afterwards without any
 * change notification.
 */
namespace LorlaTec.Model
{
    public class DynamicBMSTEM
    {
        /// <summary>
        /// BMS从机数量
        /// </summary>
        public int BMSNUM;
        /// <summary>
        /// TEM从机数量
        /// </summary>
        public int TEMNUM;

        public DynamicBMSTEM(int bMSNUM, int tEMNUM)
        {
            this.BMSNUM = bMSNUM;
            this.TEMNUM = tEMNUM;
        }
    }
}
