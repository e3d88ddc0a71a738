/*
 * Carries an old and a new byte value as public fields, both set by the constructor.
 */
using System;

namespace LorlaTec.Model.Monitoring
{
    public class ChangeBtnBackgroundPack
    {
        public Byte oldvalue;
        public  Byte newvalue;
        public ChangeBtnBackgroundPack(Byte oldvalue, Byte newvalue)
        {
            this.oldvalue = oldvalue;
            this.newvalue = newvalue;
        }
    }
}
