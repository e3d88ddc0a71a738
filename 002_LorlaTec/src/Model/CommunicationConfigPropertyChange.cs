/*
 * Holds one configuration entry's title, old and new values and remark, and raises change
 * notifications whenever any of them is assigned.
 */
namespace LorlaTec.Model
{
    public class CommunicationConfigPropertyChange : GalaSoft.MvvmLight.ViewModelBase
    {
        private string _title;
        private dynamic _oldValue;
        private dynamic _newValue;
        private string _remark;
        /// <summary>
        /// Both values start as oldValue, so a new entry shows no difference until NewValue is
        /// assigned.
        /// </summary>
        public CommunicationConfigPropertyChange(string title, dynamic oldValue, string remark = "")
        {
            Title = title;
            NewValue = oldValue;
            OldValue = oldValue;
            Remark = remark;
        }
        public string Title {
            get
            {
                return _title;
            }
            set
            {
                // Set stores the value and raises PropertyChanged for the named property only when
                // the value differs from the current one.
                Set("Title", ref _title, value);
            }
        }
        public dynamic OldValue
        {
            get
            {
                return _oldValue;
            }
            set
            {
                Set("OldValue", ref _oldValue, value);
            }
        }
        public dynamic NewValue
        {
            get
            {
                return _newValue;
            }
            set
            {
                // The values are dynamic, so the equality check behind Set uses the Equals of
                // whatever runtime type is assigned.
                Set("NewValue", ref _newValue, value);
            }
        }
        public string Remark
        {
            get
            {
                return _remark;
            }
            set
            {
                Set("Remark", ref _remark, value);
            }
        }
    }
}
