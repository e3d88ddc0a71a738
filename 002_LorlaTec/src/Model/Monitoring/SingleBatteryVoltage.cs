/*
 * Holds one cell's values for a bound view: each property writes its backing field through
 * MvvmLight's Set, which raises PropertyChanged with the given name only when the new value
 * differs from the stored one, so repeated equal readings leave the view untouched.
 */
using GalaSoft.MvvmLight;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Model.Monitoring
{
    /// <summary>
    /// 一节电芯：序号（从 1 开始）、电压、告警、被动均衡与主动均衡状态。
    /// </summary>
    public class SingleBatteryVoltage : ObservableObject
    {
        /// <summary>
        /// Fills the fields directly, so building a cell raises no change notifications; Index
        /// becomes Serial, and a cell defaults to the Nomal alarm with both balancing flags off.
        /// </summary>
        public SingleBatteryVoltage(int Index, double voltage, AlarmEnum alarm = AlarmEnum.Nomal, bool isBalanced = false, bool isActiveBalanced = false)
        {
            _serial = Index;
            _voltage = voltage;
            _alarm = alarm;
            _isBalanced = isBalanced;
            _isActiveBalanced = isActiveBalanced;
        }

        private int _serial;
        public int Serial
        {
            get => _serial;
            set => Set(nameof(Serial), ref _serial, value);
        }

        private double _voltage;
        public double Voltage
        {
            get => _voltage;
            set => Set(nameof(Voltage), ref _voltage, value);
        }

        private AlarmEnum _alarm;
        public AlarmEnum Alarm
        {
            get => _alarm;
            set => Set(nameof(Alarm), ref _alarm, value);
        }

        private bool _isBalanced;
        public bool IsBalanced
        {
            get => _isBalanced;
            set => Set(nameof(IsBalanced), ref _isBalanced, value);
        }

        private bool _isActiveBalanced;
        public bool IsActiveBalanced
        {
            get => _isActiveBalanced;
            set => Set(nameof(IsActiveBalanced), ref _isActiveBalanced, value);
        }
    }
}
