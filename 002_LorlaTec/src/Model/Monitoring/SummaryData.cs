/*
 * Holds system-wide statistics across several modules for display. These are totals, requested
 * charge and discharge limits, extreme values each paired with an ...Adr int, averages, protection
 * and warning texts, and counts with lists of faulted, charge-prohibited and discharge-prohibited
 * modules. Every property goes through Set, which raises PropertyChanged only when the new value
 * differs from the stored one. Int properties keep exactly what they are given. Currents and
 * temperatures are rounded first: SystemCurrent to two decimals, the others to one. No property is
 * derived from another, so a caller that changes an extreme value must set its ...Adr partner too,
 * and must set each count and its list separately.
 */
using Panuon.UI.Silver;
using System;

namespace LorlaTec.Model.Monitoring
{
    /// <summary>
    /// 统计量
    /// </summary>
    public class SummaryData : GalaSoft.MvvmLight.ObservableObject
    {
        #region 数据
        /// <summary>
        /// An int property: a reading has to be converted to a whole number by the caller before it
        /// is assigned, and nothing is rounded here.
        /// </summary>
        private int _stsyemVoltage;
        /// <summary>
        /// 总电压
        /// </summary>
        public int SystemVoltage
        {
            get { return _stsyemVoltage; }
            set { Set(() => SystemVoltage, ref _stsyemVoltage, value); }
        }

        /// <summary>
        /// Rounded to two decimals before the comparison, so -12.3456 becomes -12.35. The requested
        /// currents further down keep only one decimal.
        /// </summary>
        private double _stsyemCurrent;
        /// <summary>
        /// 总电流
        /// </summary>
        public double SystemCurrent
        {
            get { return _stsyemCurrent; }
            set { Set(() => SystemCurrent, ref _stsyemCurrent, Math.Round(value, 2)); }
        }

        /// <summary>
        /// The remaining, full and design capacities are independent ints. Nothing checks that the
        /// remaining value stays at or below the other two.
        /// </summary>
        private int _systemRemainCapacity;
        /// <summary>
        /// 系统剩余容量
        /// </summary>
        public int SystemRemainCapacity
        {
            get { return _systemRemainCapacity; }
            set { Set(() => SystemRemainCapacity, ref _systemRemainCapacity, value); }
        }

        private int _systemFullyCapacity;
        /// <summary>
        /// 系统标定容量
        /// </summary>
        public int SystemFullyCapacity
        {
            get { return _systemFullyCapacity; }
            set { Set(() => SystemFullyCapacity, ref _systemFullyCapacity, value); }
        }

        private int _systemDesignCapacity;
        /// <summary>
        /// 系统设计容量
        /// </summary>
        public int SystemDesignCapacity
        {
            get { return _systemDesignCapacity; }
            set { Set(() => SystemDesignCapacity, ref _systemDesignCapacity, value); }
        }

        /// <summary>
        /// Requested voltages are whole numbers, while the requested currents beside them keep one
        /// decimal.
        /// </summary>
        private int _requestCHGVoltage;
        /// <summary>
        /// 请求充电电压
        /// </summary>
        public int RequestCHGVoltage
        {
            get { return _requestCHGVoltage; }
            set { Set(() => RequestCHGVoltage, ref _requestCHGVoltage, value); }
        }

        /// <summary>
        /// Rounded to one decimal: 50.26 becomes 50.3. A later 50.34 also gives 50.3, so no notice
        /// is raised for it.
        /// </summary>
        private double _requestCHGCurrent;
        /// <summary>
        /// 请求充电电流
        /// </summary>
        public double RequestCHGCurrent
        {
            get { return _requestCHGCurrent; }
            set { Set(() => RequestCHGCurrent, ref _requestCHGCurrent, Math.Round(value, 1)); }
        }

        private int _requestDSGVoltage;
        /// <summary>
        /// 请求放电电压
        /// </summary>
        public int RequestDSGVoltage
        {
            get { return _requestDSGVoltage; }
            set { Set(() => RequestDSGVoltage, ref _requestDSGVoltage, value); }
        }

        private double _requestDSGCurrent;
        /// <summary>
        /// 请求放电电流
        /// </summary>
        public double RequestDSGCurrent
        {
            get { return _requestDSGCurrent; }
            set { Set(() => RequestDSGCurrent, ref _requestDSGCurrent, Math.Round(value, 1)); }
        }

        /// <summary>
        /// Starts with the resource text for the key "None", looked up once when the object is
        /// built. The field keeps that text until a new value is set.
        /// </summary>
        private string _inscByte = ResourceManager.Current.GetStringResourceByKey("None");
        /// <summary>
        /// 指令字节
        /// </summary>
        public string InscByte
        {
            get { return _inscByte; }
            set { Set(() => InscByte, ref _inscByte, value); }
        }

        /// <summary>
        /// Each extreme has its own ...Adr int beside it. Setting MAXSOC leaves MAXSOCAdr
        /// untouched, so a caller that updates one of the pair also sets the other.
        /// </summary>
        private int _maxSOC;
        /// <summary>
        /// 最大SOC
        /// </summary>
        public int MAXSOC
        {
            get { return _maxSOC; }
            set { Set(() => MAXSOC, ref _maxSOC, value); }
        }

        private int _maxSOCAdr;
        /// <summary>
        /// 最大SOC
        /// </summary>
        public int MAXSOCAdr
        {
            get { return _maxSOCAdr; }
            set { Set(() => MAXSOCAdr, ref _maxSOCAdr, value); }
        }

        private int _minSOC;
        /// <summary>
        /// 最小SOC
        /// </summary>
        public int MINSOC
        {
            get { return _minSOC; }
            set { Set(() => MINSOC, ref _minSOC, value); }
        }

        private int _minSOCAdr;
        /// <summary>
        /// 最小SOC
        /// </summary>
        public int MINSOCAdr
        {
            get { return _minSOCAdr; }
            set { Set(() => MINSOCAdr, ref _minSOCAdr, value); }
        }

        private int _maxSOH;
        /// <summary>
        /// 最大SOH
        /// </summary>
        public int MAXSOH
        {
            get { return _maxSOH; }
            set { Set(() => MAXSOH, ref _maxSOH, value); }
        }

        private int _maxSOHAdr;
        /// <summary>
        /// 最大SOH
        /// </summary>
        public int MAXSOHAdr
        {
            get { return _maxSOHAdr; }
            set { Set(() => MAXSOHAdr, ref _maxSOHAdr, value); }
        }

        private int _minSOH;
        /// <summary>
        /// 最小SOH
        /// </summary>
        public int MINSOH
        {
            get { return _minSOH; }
            set { Set(() => MINSOH, ref _minSOH, value); }
        }

        private int _minSOHAdr;
        /// <summary>
        /// 最小SOH
        /// </summary>
        public int MINSOHAdr
        {
            get { return _minSOHAdr; }
            set { Set(() => MINSOHAdr, ref _minSOHAdr, value); }
        }

        /// <summary>
        /// Cycle extremes are whole counts with no rounding. MAXCyclesAdr and MINCyclesAdr are
        /// plain ints with no range check.
        /// </summary>
        private int _maxCycles;
        /// <summary>
        /// 最大循环
        /// </summary>
        public int MAXCycles
        {
            get { return _maxCycles; }
            set { Set(() => MAXCycles, ref _maxCycles, value); }
        }

        private int _maxCyclesAdr;
        /// <summary>
        /// 最大循环
        /// </summary>
        public int MAXCyclesAdr
        {
            get { return _maxCyclesAdr; }
            set { Set(() => MAXCyclesAdr, ref _maxCyclesAdr, value); }
        }

        private int _minCycles;
        /// <summary>
        /// 最小循环
        /// </summary>
        public int MINCycles
        {
            get { return _minCycles; }
            set { Set(() => MINCycles, ref _minCycles, value); }
        }

        private int _minCyclesAdr;
        /// <summary>
        /// 最小循环
        /// </summary>
        public int MINCyclesAdr
        {
            get { return _minCyclesAdr; }
            set { Set(() => MINCyclesAdr, ref _minCyclesAdr, value); }
        }

        /// <summary>
        /// Temperatures keep one decimal: 45.67 becomes 45.7. A following 45.71 rounds to the same
        /// value and raises no notice.
        /// </summary>
        private double _maxMOSTemp;
        /// <summary>
        /// 最高MOS温度
        /// </summary>
        public double MAXMOSTemp
        {
            get { return _maxMOSTemp; }
            set { Set(() => MAXMOSTemp, ref _maxMOSTemp, Math.Round(value, 1)); }
        }

        private int _maxMOSTempAdr;
        /// <summary>
        /// 最高MOS温度
        /// </summary>
        public int MAXMOSTempAdr
        {
            get { return _maxMOSTempAdr; }
            set { Set(() => MAXMOSTempAdr, ref _maxMOSTempAdr, value); }
        }

        private double _minMOSTemp;
        /// <summary>
        /// 最低MOS温度
        /// </summary>
        public double MINMOSTemp
        {
            get { return _minMOSTemp; }
            set { Set(() => MINMOSTemp, ref _minMOSTemp, Math.Round(value, 1)); }
        }

        private int _minMOSTempAdr;
        /// <summary>
        /// 最低MOS温度
        /// </summary>
        public int MINMOSTempAdr
        {
            get { return _minMOSTempAdr; }
            set { Set(() => MINMOSTempAdr, ref _minMOSTempAdr, value); }
        }

        /// <summary>
        /// The environment extremes use the same one-decimal rounding as the MOS temperatures.
        /// Their ...Adr partners are stored as given.
        /// </summary>
        private double _maxENVTemp;
        /// <summary>
        /// 最大环境温度
        /// </summary>
        public double MAXENVTemp
        {
            get { return _maxENVTemp; }
            set { Set(() => MAXENVTemp, ref _maxENVTemp, Math.Round(value, 1)); }
        }

        private int _maxENVTempAdr;
        /// <summary>
        /// 最大环境温度
        /// </summary>
        public int MAXENVTempAdr
        {
            get { return _maxENVTempAdr; }
            set { Set(() => MAXENVTempAdr, ref _maxENVTempAdr, value); }
        }

        private double _minENVTemp;
        /// <summary>
        /// 最小环境温度
        /// </summary>
        public double MINENVTemp
        {
            get { return _minENVTemp; }
            set { Set(() => MINENVTemp, ref _minENVTemp, Math.Round(value, 1)); }
        }

        private int _minENVTempAdr;
        /// <summary>
        /// 最小环境温度
        /// </summary>
        public int MINENVTempAdr
        {
            get { return _minENVTempAdr; }
            set { Set(() => MINENVTempAdr, ref _minENVTempAdr, value); }
        }

        /// <summary>
        /// Cell voltage extremes are ints, unlike the double cell temperatures below them, so
        /// fractional readings are converted before assignment.
        /// </summary>
        private int _maxVoltage;
        /// <summary>
        /// 最大单体电压
        /// </summary>
        public int MAXVoltage
        {
            get { return _maxVoltage; }
            set { Set(() => MAXVoltage, ref _maxVoltage, value); }
        }

        private int _maxVoltageAdr;
        /// <summary>
        /// 最大单体电压
        /// </summary>
        public int MAXVoltageAdr
        {
            get { return _maxVoltageAdr; }
            set { Set(() => MAXVoltageAdr, ref _maxVoltageAdr, value); }
        }

        private int _minVoltage;
        /// <summary>
        /// 最小单体电压
        /// </summary>
        public int MINVoltage
        {
            get { return _minVoltage; }
            set { Set(() => MINVoltage, ref _minVoltage, value); }
        }

        private int _minVoltageAdr;
        /// <summary>
        /// 最小单体电压
        /// </summary>
        public int MINVoltageAdr
        {
            get { return _minVoltageAdr; }
            set { Set(() => MINVoltageAdr, ref _minVoltageAdr, value); }
        }

        /// <summary>
        /// Rounded to one decimal, like every other temperature in this class: 31.25 becomes 31.2
        /// or 31.3 depending on how the double stores it, so tests use values away from the
        /// midpoint.
        /// </summary>
        private double _maxCellTemp;
        /// <summary>
        /// 最大单体温度
        /// </summary>
        public double MAXCellTemp
        {
            get { return _maxCellTemp; }
            set { Set(() => MAXCellTemp, ref _maxCellTemp, Math.Round(value, 1)); }
        }

        private int _maxCellTempAdr;
        /// <summary>
        /// 最大单体温度
        /// </summary>
        public int MAXCellTempAdr
        {
            get { return _maxCellTempAdr; }
            set { Set(() => MAXCellTempAdr, ref _maxCellTempAdr, value); }
        }

        private double _minCellTemp;
        /// <summary>
        /// 最小单体温度
        /// </summary>
        public double MINCellTemp
        {
            get { return _minCellTemp; }
            set { Set(() => MINCellTemp, ref _minCellTemp, Math.Round(value, 1)); }
        }

        private int _minCellTempAdr;
        /// <summary>
        /// 最小单体温度
        /// </summary>
        public int MINCellTempAdr
        {
            get { return _minCellTempAdr; }
            set { Set(() => MINCellTempAdr, ref _minCellTempAdr, value); }
        }

        /// <summary>
        /// All four protection and warning texts start with the same "None" resource text. Set
        /// compares strings by value, so writing identical text again raises nothing.
        /// </summary>
        private string _protect1 = ResourceManager.Current.GetStringResourceByKey("None");
        /// <summary>
        /// 保护状态1
        /// </summary>
        public string Protect1
        {
            get { return _protect1; }
            set { Set(() => Protect1, ref _protect1, value); }
        }

        private string _protect2 = ResourceManager.Current.GetStringResourceByKey("None");
        /// <summary>
        /// 保护状态2
        /// </summary>
        public string Protect2
        {
            get { return _protect2; }
            set { Set(() => Protect2, ref _protect2, value); }
        }

        private string _warning1=ResourceManager.Current.GetStringResourceByKey("None");
        /// <summary>
        /// 告警1
        /// </summary>
        public string Warning1
        {
            get { return _warning1; }
            set { Set(() => Warning1, ref _warning1, value); }
        }

        private string _warning2= ResourceManager.Current.GetStringResourceByKey("None");
        /// <summary>
        /// 告警2
        /// </summary>
        public string Warning2
        {
            get { return _warning2; }
            set { Set(() => Warning2, ref _warning2, value); }
        }

        /// <summary>
        /// Averages are not computed here. AverageSOH and AverageSOC take whole numbers supplied by
        /// the caller, and AverageCellTemp takes a rounded double.
        /// </summary>
        private int _averageSOH;
        /// <summary>
        /// 平均SOH
        /// </summary>
        public int AverageSOH
        {
            get { return _averageSOH; }
            set { Set(() => AverageSOH, ref _averageSOH, value); }
        }

        private int _averageSOC;
        /// <summary>
        /// 平均SOC
        /// </summary>
        public int AverageSOC
        {
            get { return _averageSOC; }
            set { Set(() => AverageSOC, ref _averageSOC, value); }
        }
        /// <summary>
        /// The module count is not checked against the number of modules named in the fault,
        /// charge-prohibited or discharge-prohibited lists.
        /// </summary>
        private int _moduleNum;
        /// <summary>
        /// 模块数
        /// </summary>
        public int ModuleNum
        {
            get { return _moduleNum; }
            set { Set(() => ModuleNum, ref _moduleNum, value); }
        }

        /// <summary>
        /// Rounded to one decimal like the other temperatures: 25.04 becomes 25.0.
        /// </summary>
        private double _averageCellTemp;
        /// <summary>
        /// 单体平均温度
        /// </summary>
        public double AverageCellTemp
        {
            get { return _averageCellTemp; }
            set { Set(() => AverageCellTemp, ref _averageCellTemp, Math.Round(value, 1)); }
        }

        /// <summary>
        /// Current extremes are whole numbers, while SystemCurrent keeps two decimals and the
        /// requested currents keep one.
        /// </summary>
        private int _maxCurrent;
        /// <summary>
        /// 最大电流
        /// </summary>
        public int MAXCurrent
        {
            get { return _maxCurrent; }
            set { Set(() => MAXCurrent, ref _maxCurrent, value); }
        }

        private int _maxCurrentAdr;
        /// <summary>
        /// 最大电流
        /// </summary>
        public int MAXCurrentAdr
        {
            get { return _maxCurrentAdr; }
            set { Set(() => MAXCurrentAdr, ref _maxCurrentAdr, value); }
        }

        private int _minCurrent;
        /// <summary>
        /// 最小电流
        /// </summary>
        public int MINCurrent
        {
            get { return _minCurrent; }
            set { Set(() => MINCurrent, ref _minCurrent, value); }
        }

        private int _minCurrentAdr;
        /// <summary>
        /// 最小电流
        /// </summary>
        public int MINCurrentAdr
        {
            get { return _minCurrentAdr; }
            set { Set(() => MINCurrentAdr, ref _minCurrentAdr, value); }
        }

        /// <summary>
        /// The count is assigned separately from FaultModuleAdr, and neither one is derived from
        /// the other.
        /// </summary>
        private int faultModuleNum;
        /// <summary>
        /// 故障模块数
        /// </summary>
        public int FaultModuleNum
        {
            get { return faultModuleNum; }
            set { Set(() => FaultModuleNum, ref faultModuleNum, value); }
        }

        /// <summary>
        /// The module lists start as an empty string rather than the "None" resource text used by
        /// the protection and warning texts.
        /// </summary>
        private string faultModuleAdr = string.Empty;
        /// <summary>
        /// 故障模块列表
        /// </summary>
        public string FaultModuleAdr
        {
            get { return faultModuleAdr; }
            set { Set(() => FaultModuleAdr, ref faultModuleAdr, value); }
        }

        /// <summary>
        /// The charge-prohibited count and list pair up like the fault pair: two separate
        /// properties, each raising its own notice.
        /// </summary>
        private int _CHGPModuleNum;
        /// <summary>
        /// 充电禁止模块数
        /// </summary>
        public int CHGPModuleNum
        {
            get { return _CHGPModuleNum; }
            set { Set(() => CHGPModuleNum, ref _CHGPModuleNum, value); }
        }

        private string _CHGPModuleAdr = string.Empty;
        /// <summary>
        /// 充电禁止模块列表
        /// </summary>
        public string CHGPModuleAdr
        {
            get { return _CHGPModuleAdr; }
            set { Set(() => CHGPModuleAdr, ref _CHGPModuleAdr, value); }
        }

        private int _DSGPModuleNum;
        /// <summary>
        /// 放电禁止模块数
        /// </summary>
        public int DSGPModuleNum
        {
            get { return _DSGPModuleNum; }
            set { Set(() => DSGPModuleNum, ref _DSGPModuleNum, value); }
        }

        /// <summary>
        /// Starts with the same empty text as the other module lists. The text format of the list
        /// is whatever the caller assigns.
        /// </summary>
        private string _DSGPModuleAdr = string.Empty;
        /// <summary>
        /// 放电禁止模块列表
        /// </summary>
        public string DSGPModuleAdr
        {
            get { return _DSGPModuleAdr; }
            set { Set(() => DSGPModuleAdr, ref _DSGPModuleAdr, value); }
        }
        #endregion
    }
}
