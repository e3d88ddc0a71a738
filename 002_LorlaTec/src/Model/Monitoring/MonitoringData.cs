/*
 * Bindable record for one monitored item: a name given at construction, plus a title, a read value
 * and a unit. The read value and unit are typed as object, so any value or text can be shown. Each
 * setter goes through Set, so assigning an equal value raises no change notification.
 */
using GalaSoft.MvvmLight;

namespace LorlaTec.Model.Monitoring
{
    public class MonitoringData : ObservableObject
    {
        private string _name;

        public MonitoringData(string name)
        {
            Name = name;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                Set("Name", ref _name, value);
            }
        }
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                Set("Title", ref _title, value);
            }
        }


        private object _readValue;
        public object ReadValue
        {
            get { return _readValue; }
            set
            {
                Set("ReadValue", ref _readValue, value);
            }
        }


        private object _unit;
        public object Unit
        {
            get { return _unit; }
            set
            {
                Set("Unit", ref _unit, value);
            }
        }

    }
}
