/*
 * Holds one temperature point for a bound view; every property writes through MvvmLight's Set, so
 * PropertyChanged fires only when a value actually changes.
 */
using GalaSoft.MvvmLight;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Model.Monitoring
{
    /// <summary>
    /// 一个温度测点：名称、温度（摄氏度）和告警；MaxTemperature、MinTemperature 是出厂检测的合格范围。
    /// </summary>
    public class TemperatureInfo : ObservableObject
    {
        /// <summary>
        /// The name becomes Title, and the fields are set directly so no notifications fire;
        /// MaxTemperature and MinTemperature stay 0 until assigned, and the alarm defaults to
        /// Nomal.
        /// </summary>
        public TemperatureInfo(string name, double temperature, AlarmEnum alarm = AlarmEnum.Nomal)
        {
            _title = name;
            _temperature = temperature;
            _alarm = alarm;
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => Set(nameof(Title), ref _title, value);
        }

        private double _temperature;
        public double Temperature
        {
            get => _temperature;
            set => Set(nameof(Temperature), ref _temperature, value);
        }

        private AlarmEnum _alarm;
        public AlarmEnum Alarm
        {
            get => _alarm;
            set => Set(nameof(Alarm), ref _alarm, value);
        }

        /// <summary>
        /// This range is only stored here; nothing in this class compares Temperature against it.
        /// </summary>
        private double _maxTemperature;
        public double MaxTemperature
        {
            get => _maxTemperature;
            set => Set(nameof(MaxTemperature), ref _maxTemperature, value);
        }

        private double _minTemperature;
        public double MinTemperature
        {
            get => _minTemperature;
            set => Set(nameof(MinTemperature), ref _minTemperature, value);
        }
    }
}
