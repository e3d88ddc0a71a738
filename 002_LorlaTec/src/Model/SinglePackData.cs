/*
 * Holds one battery pack's latest readings as bindable properties for a WPF view. Each scalar or
 * string setter writes its backing field and then raises PropertyChanged under the property's own
 * name, so bound controls refresh on every assignment, even when the value is unchanged. The three
 * StrFlag properties instead go through ViewModelBase.Set, which notifies only on a real change.
 * Cell voltages and temperatures are kept in ObservableCollection instances, which report item
 * additions and removals themselves. Derived-looking values such as SOC, voltage difference and
 * average temperature are never computed here, so the code that fills the object must set each
 * one.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace LorlaTec.Model
{
  /// <summary>
  /// 单个电池包详细信息
  /// </summary>
  public class SinglePackData : ViewModelBase
  {
    #region private

    /// <summary>
    /// 序号
    /// </summary>
    private int index = 0;
    /// <inheritdoc cref="index"/>
    public int Index
    {
      get { return index; }
      set
      {
        index = value;
        // The string passed here must match the property name exactly, because bindings match on
        // it; renaming a property without updating its string leaves its bound views stale.
        this.RaisePropertyChanged("Index");
      }
    }

    /// <summary>
    /// 电池包号
    /// </summary>
    private int packNo = 0;
    /// <inheritdoc cref="packNo"/>
    public int PackNo
    {
      get { return packNo; }
      set
      {
        packNo = value;
        this.RaisePropertyChanged("PackNo");
      }
    }

    /// <summary>
    /// 时间
    /// </summary>
    public string dataTime = string.Empty;
    /// <inheritdoc cref="dataTime"/>
    public string DataTime
    {
      get { return dataTime; }
      set
      {
        // dataTime is a public field, so code that assigns the field directly skips this setter
        // and raises no PropertyChanged, leaving bound views showing the old text.
        dataTime = value;
        this.RaisePropertyChanged("DataTime");
      }
    }

    /// <summary>
    /// 当前电流
    /// </summary>
    private double current = 0;
    /// <inheritdoc cref="current"/>
    public double Current
    {
      get { return current; }
      set
      {
        // No sign or range is enforced; charge and discharge values of either sign are stored
        // exactly as given.
        current = value;
        this.RaisePropertyChanged("Current");
      }
    }

    /// <summary>
    /// A text form kept next to the numeric Current; setting one does not touch the other, so the
    /// caller must update both to keep them in step.
    /// </summary>
    private string currentInfo;
    public string CurrentInfo
    {
      get { return currentInfo; }
      set
      {
        currentInfo = value;
        this.RaisePropertyChanged("CurrentInfo");
      }
    }

    /// <summary>
    /// 当前总压
    /// </summary>
    private double totalVoltage = 0;
    /// <inheritdoc cref="totalVoltage"/>
    public double TotalVoltage
    {
      get { return totalVoltage; }
      set
      {
        totalVoltage = value;
        this.RaisePropertyChanged("TotalVoltage");
      }
    }

    /// <summary>
    /// 剩余容量
    /// </summary>
    private double remainingCapacity = 0;
    /// <inheritdoc cref="remainingCapacity"/>
    public double RemainingCapacity
    {
      get { return remainingCapacity; }
      set
      {
        // RemainingCapacity, FullCapacity and DesignCapacity are independent fields with no
        // cross-checks, so a remaining value above the full value is stored as given.
        remainingCapacity = value;
        this.RaisePropertyChanged("RemainingCapacity");
      }
    }

    /// <summary>
    /// 满充容量
    /// </summary>
    private double fullCapacity = 0;
    /// <inheritdoc cref="fullCapacity"/>
    public double FullCapacity
    {
      get { return fullCapacity; }
      set
      {
        fullCapacity = value;
        this.RaisePropertyChanged("FullCapacity");
      }
    }

    /// <summary>
    /// 设计容量
    /// </summary>
    private double designCapacity = 0;
    /// <inheritdoc cref="designCapacity"/>
    public double DesignCapacity
    {
      get { return designCapacity; }
      set
      {
        designCapacity = value;
        this.RaisePropertyChanged("DesignCapacity");
      }
    }

    /// <summary>
    /// SOC
    /// </summary>
    private double soc = 0;
    ///<inheritdoc cref="soc"/>
    public double SOC
    {
      get { return soc; }
      set
      {
        // SOC is not derived from the capacity properties; changing RemainingCapacity or
        // FullCapacity leaves SOC as it was until it is written here.
        soc = value;
        this.RaisePropertyChanged("SOC");
      }
    }

    /// <summary>
    /// 最大电压
    /// </summary>
    private double singleMaxVoltage = 0;
    ///<inheritdoc cref="singleMaxVoltage"/>
    public double SingleMaxVoltage
    {
      get { return singleMaxVoltage; }
      set
      {
        singleMaxVoltage = value;
        this.RaisePropertyChanged("SingleMaxVoltage");
      }
    }

    /// <summary>
    /// 最小电压
    /// </summary>
    private double singleMinVoltage = 0;
    /// <inheritdoc cref="singleMinVoltage"/>
    public double SingleMinVoltage
    {
      get { return singleMinVoltage; }
      set
      {
        singleMinVoltage = value;
        this.RaisePropertyChanged("SingleMinVoltage");
      }
    }

    /// <summary>
    /// 压差
    /// </summary>
    private double singleVoltageDiff = 0;
    /// <inheritdoc cref="singleVoltageDiff"/>
    public double SingleVoltageDiff
    {
      get { return singleVoltageDiff; }
      set
      {
        // Kept apart from SingleMaxVoltage and SingleMinVoltage, so updating either of those does
        // not change it; for example, 3.450 and 3.400 show a difference of 0.050 only if the
        // caller writes 0.050 here.
        singleVoltageDiff = value;
        this.RaisePropertyChanged("SingleVoltageDiff");
      }
    }

    /// <summary>
    /// 警告信息
    /// </summary>
    private string warnningMsg = string.Empty;
    /// <inheritdoc cref="warnningMsg"/>
    public string WarnningMsg
    {
      get { return warnningMsg; }
      set
      {
        // The string fields start as string.Empty, so a view shows blank text before the first
        // update, but the setter accepts null without any check.
        warnningMsg = value;
        this.RaisePropertyChanged("WarnningMsg");
      }
    }

    /// <summary>
    /// 故障信息
    /// </summary>
    private string errMsg = string.Empty;
    /// <inheritdoc cref="errMsg"/>
    public string ErrMsg
    {
      get { return errMsg; }
      set
      {
        errMsg = value;
        this.RaisePropertyChanged("ErrMsg");
      }
    }

    /// <summary>
    /// 原因
    /// </summary>
    private string recordReason = string.Empty;
    /// <inheritdoc cref="recordReason"/>
    public string RecordReason
    {
      get { return recordReason; }
      set
      {
        recordReason = value;
        this.RaisePropertyChanged("RecordReason");
      }
    }

    /// <summary>
    /// 保护信息
    /// </summary>
    private string protectMsg = string.Empty;
    /// <inheritdoc cref="protectMsg"/>
    public string ProtectMsg
    {
      get { return protectMsg; }
      set
      {
        protectMsg = value;
        this.RaisePropertyChanged("ProtectMsg");
      }
    }

    /// <summary>
    /// 系统状态
    /// </summary>
    private string systemStatusMsg = string.Empty;
    /// <inheritdoc cref="systemStatusMsg"/>
    public string SystemStatusMsg
    {
      get { return systemStatusMsg; }
      set
      {
        systemStatusMsg = value;
        this.RaisePropertyChanged("SystemStatusMsg");
      }
    }

    /// <summary>
    /// BMS序列号
    /// </summary>
    private string bmsSN = string.Empty;
    /// <inheritdoc cref="bmsSN"/>
    public string BMSSN
    {
      get { return bmsSN; }
      set
      {
        bmsSN = value;
        this.RaisePropertyChanged("BMSSN");
      }
    }

    /// <summary>
    /// 累计充电容量(10mAh)
    /// </summary>
    private double _mO_TotalCHGCapacity = 0.0;
    /// <inheritdoc cref="_mO_TotalCHGCapacity"/>
    public double MO_TotalCHGCapacity
    {
      // No scaling happens here: a stored 150 in this 10mAh unit stands for 1500 mAh only if the
      // caller stores raw units, so readers and writers must agree on the form.
      get { return _mO_TotalCHGCapacity; }
      set
      {
        _mO_TotalCHGCapacity = value;
        this.RaisePropertyChanged("MO_TotalCHGCapacity");
      }
    }

    /// <summary>
    /// 累计放电容量(10mAh)
    /// </summary>
    private double _mO_TotalDSGCapacity = 0.0;
    /// <inheritdoc cref="_mO_TotalDSGCapacity"/>
    public double MO_TotalDSGCapacity
    {
      get { return _mO_TotalDSGCapacity; }
      set
      {
        _mO_TotalDSGCapacity = value;
        this.RaisePropertyChanged("MO_TotalDSGCapacity");
      }
    }

    /// <summary>
    /// 累计充电功率(0.1WH)
    /// </summary>
    private double _mO_TotalCHGElectronic = 0.0;
    /// <inheritdoc cref="_mO_TotalCHGElectronic"/>
    public double MO_TotalCHGElectronic
    {
      // In the 0.1Wh unit named above, a raw 250 would mean 25 Wh; the property stores whatever
      // number the caller supplies.
      get { return _mO_TotalCHGElectronic; }
      set
      {
        _mO_TotalCHGElectronic = value;
        this.RaisePropertyChanged("MO_TotalCHGElectronic");
      }
    }

    /// <summary>
    /// 累计放电功率(0.1Wh)
    /// </summary>
    private double _mO_TotalDSGElectronic = 0.0;
    /// <inheritdoc cref="_mO_TotalDSGElectronic"/>
    public double MO_TotalDSGElectronic
    {
      get { return _mO_TotalDSGElectronic; }
      set
      {
        _mO_TotalDSGElectronic = value;
        this.RaisePropertyChanged("MO_TotalDSGElectronic");
      }
    }



    /// <summary>
    /// 充电电压请求
    /// </summary>
    private double _requestCHGVoltage;
    /// <inheritdoc cref="_requestCHGVoltage"/>
    public double RequestCHGVoltage
    {
      get { return _requestCHGVoltage; }
      set
      {
        // The four request fields have no initializer and so start at the double default of 0.0,
        // matching the other numeric fields.
        _requestCHGVoltage = value;
        this.RaisePropertyChanged("RequestCHGVoltage");
      }
    }

    /// <summary>
    /// 充电电流请求
    /// </summary>
    private double _requestCHGCurrente;
    /// <inheritdoc cref="_requestCHGCurrente"/>
    public double RequestCHGCurrent
    {
      get { return _requestCHGCurrente; }
      set
      {
        _requestCHGCurrente = value;
        // The backing field's name differs from the property, but notification uses the property
        // name RequestCHGCurrent, which is the name bindings listen for.
        this.RaisePropertyChanged("RequestCHGCurrent");
      }
    }

    /// <summary>
    /// 放电电压请求
    /// </summary>
    private double _requestDSGVoltage;
    /// <inheritdoc cref="_requestDSGVoltage"/>
    public double RequestDSGVoltage
    {
      get { return _requestDSGVoltage; }
      set
      {
        _requestDSGVoltage = value;
        this.RaisePropertyChanged("RequestDSGVoltage");
      }
    }

    /// <summary>
    /// 放电电流请求
    /// </summary>
    private double _requestDSGCurrent;
    /// <inheritdoc cref="_requestDSGCurrent"/>
    public double RequestDSGCurrent
    {
      get { return _requestDSGCurrent; }
      set
      {
        _requestDSGCurrent = value;
        this.RaisePropertyChanged("RequestDSGCurrent");
      }
    }

    /// <summary>
    /// 循环次数
    /// </summary>
    private double _cycles = 0;
    /// <inheritdoc cref="_cycles"/>
    public double Cycles
    {
      get { return _cycles; }
      set
      {
        // Typed as double, so fractional cycle counts are accepted and stored unchanged.
        _cycles = value;
        this.RaisePropertyChanged("Cycles");
      }
    }

    /// <summary>
    /// 独立单包电压
    /// </summary>
    private double _independentVoltage = 0;
    /// <inheritdoc cref="_independentVoltage"/>
    public double IndependentVoltage
    {
      get { return _independentVoltage; }
      set
      {
        _independentVoltage = value;
        this.RaisePropertyChanged("IndependentVoltage");
      }
    }

    /// <summary>
    /// 独立电流
    /// </summary>
    private double _independentCurrent = 0;
    /// <inheritdoc cref="_independentCurrent"/>
    public double IndependentCurrent
    {
      get { return _independentCurrent; }
      set
      {
        _independentCurrent = value;
        this.RaisePropertyChanged("IndependentCurrent");
      }
    }
    /// <summary>
    /// 单体BMS电压
    /// </summary>
    private ObservableCollection<double> singleBMSVoltages = new ObservableCollection<double>();
    /// <inheritdoc cref="singleBMSVoltages"/>
    public ObservableCollection<double> SingleBMSVoltages
    {
      get { return singleBMSVoltages; }
      set
      {
        // Replacing the whole collection raises this notification so bindings switch to the new
        // instance; adding, removing or replacing items in place raises the collection's own
        // CollectionChanged instead.
        singleBMSVoltages = value;
        this.RaisePropertyChanged("SingleBMSVoltages");
      }
    }

    /// <summary>
    /// 电池温度
    /// </summary>
    private ObservableCollection<double> temperatures = new ObservableCollection<double>();
    /// <inheritdoc cref="temperatures"/>
    public ObservableCollection<double> Temperatures
    {
      // There is no setter, so this collection instance lasts as long as the object; callers
      // update it in place, for example with Clear and Add, and bindings never need to rebind.
      get { return temperatures; }
    }

    private double _averageCellTemp = 0d;
    public double AverageCellTemp
    {
      get { return _averageCellTemp; }
      set
      {
        // Not computed from Temperatures; readings of 25 and 27 give 26 here only if the caller
        // writes 26.
        _averageCellTemp = value;
        this.RaisePropertyChanged("AverageCellTemp");
      }
    }

    /// <summary>
    /// BMS SN
    /// </summary>
    private string _strFlag1 = string.Empty;

    public string StrFlag1
    {
      get { return _strFlag1; }
      // Set compares the new value with the current one and raises PropertyChanged only when they
      // differ, unlike the plain setters above.
      set { Set("StrFlag1", ref _strFlag1, value); }
    }

    /// <summary>
    /// 硬件版本号
    /// </summary>
    private string _strFlag2 = string.Empty;

    public string StrFlag2
    {
      get { return _strFlag2; }
      set { Set("StrFlag2", ref _strFlag2, value); }
    }

    /// <summary>
    /// 软件版本号
    /// </summary>
    private string _strFlag3 = string.Empty;
    public string StrFlag3
    {
      get { return _strFlag3; }
      // Same change-only notification as StrFlag1 and StrFlag2; assigning an equal string raises
      // nothing.
      set { Set("StrFlag3", ref _strFlag3, value); }
    }

    #endregion

  }
}
