/*
 * Keeps one battery module's live readings as bindable properties for a monitoring view. Every
 * double setter rounds to two decimals and passes the result to Set, which stores it and raises
 * PropertyChanged only when the rounded value differs. The int and collection setters store the
 * value and raise a notice on every assignment. Per-cell voltages sit in a list of sixteen
 * entries, and temperatures sit in a list of six: four cell sensors followed by the MOS and
 * environment readings. TemperDiff and TemperDiffOne2Four are computed on each read and depend on
 * the last two list entries being those MOS and environment readings.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LorlaTec.Model.Monitoring
{
    /// <summary>
    /// 监控数据
    /// </summary>
    public class BMSMonitoringData : ObservableObject
    {
        /// <summary>
        /// bms模块
        /// </summary>
        public BMSMonitoringData()
        {
        }

        #region 数值
        /// <summary>
        /// Stored rounded: 52.4567 becomes 52.46. A later 52.4612 also becomes 52.46, so Set raises
        /// nothing for it.
        /// </summary>
        private double _allVoltage;
        /// <summary>
        /// 总电压
        /// </summary>
        public double AllVoltage
        {
            get { return _allVoltage; }
            // Raises PropertyChanged for TemperDiff on every
            // assignment, even when the voltage itself did not change.
            set { Set(() => AllVoltage, ref _allVoltage, Math.Round(value, 2)); RaisePropertyChanged(nameof(TemperDiff)); }
        }

        /// <summary>
        /// Rounding only trims digits and keeps the sign, so -3.14159 is stored as -3.14.
        /// </summary>
        private double _selectCurrent;
        /// <summary>
        /// 总电流
        /// </summary>
        public double SelectCurrent
        {
            get { return _selectCurrent; }
            set { Set(() => SelectCurrent, ref _selectCurrent, Math.Round(value, 2)); }
        }

        private double _selectSoc;
        /// <summary>
        /// SOC
        /// </summary>
        public double SelectSOC
        {
            // The comparison happens after rounding. Writing 87.451 and then 87.454 stores 87.45
            // both times, so the second write is silent.
            get { return _selectSoc; }
            set { Set(() => SelectSOC, ref _selectSoc, Math.Round(value, 2)); }
        }

        private double _selectSoh;
        /// <summary>
        /// SOH
        /// </summary>
        public double SelectSOH
        {
            get { return _selectSoh; }
            set { Set(() => SelectSOH, ref _selectSoh, Math.Round(value, 2)); }
        }

        private double _remainingCapacity;
        /// <summary>
        /// 剩余容量
        /// </summary>
        public double RemainingCapacity
        {
            get { return _remainingCapacity; }
            set { Set(() => RemainingCapacity, ref _remainingCapacity, Math.Round(value, 2)); }
        }

        private double _fullCapacity;
        /// <summary>
        /// 满充容量
        /// </summary>
        public double FullCapacity
        {
            get { return _fullCapacity; }
            set { Set(() => FullCapacity, ref _fullCapacity, Math.Round(value, 2)); }
        }

        private double _loadCurrent;
        /// <summary>
        /// 负载电流
        /// </summary>
        public double LoadCurrent
        {
            get { return _loadCurrent; }
            set { Set(() => LoadCurrent, ref _loadCurrent, Math.Round(value, 2)); }
        }

        private double _tnSoc;
        /// <summary>
        /// 开路电压SOC
        /// </summary>
        public double TNSOC
        {
            get { return _tnSoc; }
            set { Set(() => TNSOC, ref _tnSoc, Math.Round(value, 2)); }
        }

        private double _realSoc;
        /// <summary>
        /// 真实SOC
        /// </summary>
        public double RealSOC
        {
            get { return _realSoc; }
            set { Set(() => RealSOC, ref _realSoc, Math.Round(value, 2)); }
        }

        private double _totalDischargeCapacity;
        /// <summary>
        /// 总放电容量
        /// </summary>
        public double TotalDischargeCapacity
        {
            get { return _totalDischargeCapacity; }
            set { Set(() => TotalDischargeCapacity, ref _totalDischargeCapacity, Math.Round(value, 2)); }
        }

        private double _totalChargeCapacity;
        /// <summary>
        /// 总充电容量
        /// </summary>
        public double TotalChargeCapacity
        {
            get { return _totalChargeCapacity; }
            set { Set(() => TotalChargeCapacity, ref _totalChargeCapacity, Math.Round(value, 2)); }
        }


        private double _estimatedChgTime;
        /// <summary>
        /// 预估充电时间
        /// </summary>
        public double EstimatedChgTime
        {
            get { return _estimatedChgTime; }
            set { Set(() => EstimatedChgTime, ref _estimatedChgTime, Math.Round(value, 2)); }
        }

        private double _estimatedDsgTime;
        /// <summary>
        /// 预估放电时间
        /// </summary>
        public double EstimatedDsgTime
        {
            get { return _estimatedDsgTime; }
            set { Set(() => EstimatedDsgTime, ref _estimatedDsgTime, Math.Round(value, 2)); }
        }

        private double _realRemainCapacity;
        /// <summary>
        /// 实时剩余容量
        /// </summary>
        public double RealRemainCapacity
        {
            get { return _realRemainCapacity; }
            set { Set(() => RealRemainCapacity, ref _realRemainCapacity, Math.Round(value, 2)); }
        }

        private double _realFullyCapacity;
        /// <summary>
        /// 实时校表满容量
        /// </summary>
        public double RealFullyCapacity
        {
            get { return _realFullyCapacity; }
            set { Set(() => RealFullyCapacity, ref _realFullyCapacity, Math.Round(value, 2)); }
        }

        private double _caliSoc;
        /// <summary>
        /// 校准后SOC
        /// </summary>
        public double CaliSOC
        {
            get { return _caliSoc; }
            set { Set(() => CaliSOC, ref _caliSoc, Math.Round(value, 2)); }
        }

        private double _caliRemainCapacity;
        /// <summary>
        /// 校准后剩余容量
        /// </summary>
        public double CaliRemainCapacity
        {
            get { return _caliRemainCapacity; }
            set { Set(() => CaliRemainCapacity, ref _caliRemainCapacity, Math.Round(value, 2)); }
        }

        private double _caliFullyCapacity;
        /// <summary>
        /// 校准后总容量
        /// </summary>
        public double CaliFullyCapacity
        {
            get { return _caliFullyCapacity; }
            set { Set(() => CaliFullyCapacity, ref _caliFullyCapacity, Math.Round(value, 2)); }
        }

        /// <summary>
        /// Unlike the rounded doubles, this setter assigns the value and raises PropertyChanged on
        /// every write, even when the count is unchanged.
        /// </summary>
        private int _cycles;
        /// <summary>
        /// 累计循环次数
        /// </summary>
        public int Cycles
        {
            get { return _cycles; }
            set { _cycles = value; RaisePropertyChanged(nameof(Cycles)); }
        }

        private double _independentVoltage;
        /// <summary>
        /// 独立区域电压
        /// </summary>
        public double IndependentVoltage
        {
            get { return _independentVoltage; }
            set { Set(() => IndependentVoltage, ref _independentVoltage, Math.Round(value, 2)); }
        }

        private double _independentCurrent;
        /// <summary>
        /// 独立区域电流
        /// </summary>
        public double IndependentCurrent
        {
            get { return _independentCurrent; }
            set { Set(() => IndependentCurrent, ref _independentCurrent, Math.Round(value, 2)); }
        }
        /// <summary>
        /// The All* capacities stand apart from FullCapacity and RemainingCapacity. No setter in
        /// this class derives one of these values from another.
        /// </summary>
        private double _allFullCapacity;
        /// <summary>
        /// 独立区域满容量
        /// </summary>
        public double AllFullCapacity
        {
            get { return _allFullCapacity; }
            set { Set(() => AllFullCapacity, ref _allFullCapacity, Math.Round(value, 2)); }
        }

        private double _allRemainCapacity;
        /// <summary>
        /// 独立区域剩余容量
        /// </summary>
        public double AllRemainCapacity
        {
            get { return _allRemainCapacity; }
            set { Set(() => AllRemainCapacity, ref _allRemainCapacity, Math.Round(value, 2)); }
        }

        private double _totalAh;
        /// <summary>
        /// 模块总充电容量
        /// </summary>
        public double TotalAh
        {
            get { return _totalAh; }
            set { Set(() => TotalAh, ref _totalAh, Math.Round(value, 2)); }
        }

        private double _totalKwh;
        /// <summary>
        /// 模块总充电电量
        /// </summary>
        public double TotalKwh
        {
            get { return _totalKwh; }
            set { Set(() => TotalKwh, ref _totalKwh, Math.Round(value, 2)); }
        }

        private double _totalDischargeElectronic;
        /// <summary>
        /// 总放电电量
        /// </summary>
        public double TotalDischargeElectronic
        {
            get { return _totalDischargeElectronic; }
            set { Set(() => TotalDischargeElectronic, ref _totalDischargeElectronic, Math.Round(value, 2)); }
        }

        private double _totalChargeElectronic;
        /// <summary>
        /// 总充电电量
        /// </summary>
        public double TotalChargeElectronic
        {
            get { return _totalChargeElectronic; }
            set { Set(() => TotalChargeElectronic, ref _totalChargeElectronic, Math.Round(value, 2)); }
        }
        #endregion

        /// <summary>
        /// 各串信息
        /// </summary>
        private ObservableCollection<SingleBatteryVoltage> _singleBatteries = new ObservableCollection<SingleBatteryVoltage>() {
             new SingleBatteryVoltage(1, 0),
                    new SingleBatteryVoltage(2, 0),
                    new SingleBatteryVoltage(3, 0),
                    new SingleBatteryVoltage(4, 0),
                    new SingleBatteryVoltage(5, 0),
                    new SingleBatteryVoltage(6, 0),
                    new SingleBatteryVoltage(7, 0),
                    new SingleBatteryVoltage(8, 0),
                    new SingleBatteryVoltage(9, 0),
                    new SingleBatteryVoltage(10, 0),
                    new SingleBatteryVoltage(11, 0),
                    new SingleBatteryVoltage(12, 0),
                    new SingleBatteryVoltage(13, 0),
                    new SingleBatteryVoltage(14, 0),
                    new SingleBatteryVoltage(15, 0),
                    new SingleBatteryVoltage(16, 0)
        };
        /// <summary>
        /// The list starts with sixteen entries built as (1, 0) through (16, 0). Replacing the
        /// whole collection raises a notice here, but changing entries inside it does not pass
        /// through this setter.
        /// </summary>
        public ObservableCollection<SingleBatteryVoltage> SingleBatteries
        {
            get { return _singleBatteries; }
            set { _singleBatteries = value; RaisePropertyChanged(nameof(SingleBatteries)); }
        }


        /// <summary>
        /// A plain int with no range check. Nothing here compares it with the length of
        /// SingleBatteries.
        /// </summary>
        private int _maxSingleIndex;
        /// <summary>
        /// 最高单串序列号从1开始
        /// </summary>
        public int MaxSingleIndex
        {
            get { return _maxSingleIndex; }
            set { _maxSingleIndex = value; RaisePropertyChanged(nameof(MaxSingleIndex)); }
        }

        /// <summary>
        /// Like MaxSingleIndex, it raises a notice on every assignment and has no bounds check.
        /// </summary>
        private int _minSingleIndex;
        /// <summary>
        /// 最低单串序列号从1开始
        /// </summary>
        public int MinSingleIndex
        {
            get { return _minSingleIndex; }
            set { _minSingleIndex = value; RaisePropertyChanged(nameof(MinSingleIndex)); }
        }

        private double _maxSingleBatteryVoltage;
        /// <summary>
        /// 最高单串电压
        /// </summary>
        public double MaxSingleBatteryVoltage
        {
            get { return _maxSingleBatteryVoltage; }
            set { Set(() => MaxSingleBatteryVoltage, ref _maxSingleBatteryVoltage, Math.Round(value, 2)); }
        }

        private double _minSingleBatteryVoltage;
        /// <summary>
        /// 最低单串电压
        /// </summary>
        public double MinSingleBatteryVoltage
        {
            get { return _minSingleBatteryVoltage; }
            set { Set(() => MinSingleBatteryVoltage, ref _minSingleBatteryVoltage, Math.Round(value, 2)); }
        }

        /// <summary>
        /// Not computed from the highest and lowest cell voltages. The caller assigns it, and it is
        /// rounded to two decimals like them.
        /// </summary>
        private double _voltageDifference;
        /// <summary>
        /// 电压差
        /// </summary>
        public double VoltageDifference
        {
            get { return _voltageDifference; }
            set { Set(() => VoltageDifference, ref _voltageDifference, Math.Round(value, 2)); }
        }

        /// <summary>
        /// Labels are looked up once, when the object is created: the header text plus "1" to "4",
        /// then the MOS and environment headers. The last two entries must stay the MOS and
        /// environment readings, because both spread properties drop the last two entries.
        /// </summary>
        private ObservableCollection<TemperatureInfo> _temperatures = new ObservableCollection<TemperatureInfo>() {
            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")+"1",0),
            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")+"2",0),
            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")+"3",0),
            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")+"4",0),

            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),0),
            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),0)
        };

        /// <summary>
        /// 所有单体温度信息
        /// </summary>
        public ObservableCollection<TemperatureInfo> Temperatures
        {
            get { return _temperatures; }
            // Replacing the list raises a notice for Temperatures only. The only notice TemperDiff
            // gets is the one raised by the AllVoltage setter.
            set { _temperatures = value; RaisePropertyChanged(nameof(Temperatures)); }
        }
        /// <summary>
        /// 不包括环境温度和MOS温度
        /// 温差
        /// </summary>
        public double TemperDiff
        {
            get
            {
                // An empty list yields 0. Otherwise at least three entries are needed, since the
                // last two are dropped and Max and Min each need one value left.
                if (Temperatures.Count <= 0)
                {
                    return 0;
                }
                // Example: with readings 25.1, 27.4, 26.0 and 24.8 plus MOS 40 and environment 22,
                // Take(4) keeps the first four. The result is 27.4 minus 24.8, rounded to 2.6.
                return Math.Round(Temperatures.Take(Temperatures.Count - 2).Max(t => t.Temperature) - Temperatures.Take(Temperatures.Count - 2).Min(t => t.Temperature), 2);
            }
        }

        /// <summary>
        /// Limits the spread to at most the first four sensors by taking Count minus 2, capped at
        /// 4. With the default six entries that is 4, the same as TemperDiff; with ten entries it
        /// is 4 rather than 8. This class raises no change notice for this property.
        /// </summary>
        public double TemperDiffOne2Four
        {
            get
            {
                if (Temperatures.Count <= 0)
                {
                    return 0;
                }
                return Math.Round(Temperatures.Take(Temperatures.Count - 2 > 4? 4:Temperatures.Count - 2).Max(t => t.Temperature) - Temperatures.Take(Temperatures.Count - 2 > 4 ? 4 : Temperatures.Count - 2).Min(t => t.Temperature), 2);
            }
        }
    }
}
