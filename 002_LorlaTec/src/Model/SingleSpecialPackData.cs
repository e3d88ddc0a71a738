/*
 * Holds one special fault record as bindable properties: a timestamp, electrical readings, extreme
 * cell voltages and temperatures, MOS and ambient temperatures, an event type and ten event text
 * slots. Every setter stores the value and then raises PropertyChanged under the property's own
 * name, with no validation and no check for an unchanged value. The property doc comments are
 * inherited, through inheritdoc, from the like-named members of AddFaultBatteryDataModel. The
 * event slots start as the text "0x00", so a record that never receives event data still displays
 * a value. They are plain strings, so nothing here parses or checks their format.
 */
using GalaSoft.MvvmLight;

namespace LorlaTec.Model
{
  /// <summary>
  /// 特殊故障数据模型
  /// </summary>
  public class SingleSpecialPackData : ViewModelBase
  {
    /// <inheritdoc cref="AddFaultBatteryDataModel.Index"/>
    private int index;
    /// <inheritdoc cref="AddFaultBatteryDataModel.Index"/>
    public int Index
    {
      get { return index; }
      set
      {
        // Stored as given, with no check for duplicates or negative values; uniqueness across
        // records, if needed, is up to the code that fills them.
        index = value;
        this.RaisePropertyChanged("Index");
      }
    }

    /// <summary>
    /// 时间
    /// </summary>
    public string dataTime = string.Empty;
    /// <inheritdoc cref="AddFaultBatteryDataModel.DataTime"/>
    public string DataTime
    {
      get { return dataTime; }
      set
      {
        // dataTime is public, so assigning the field directly skips this setter and sends no
        // PropertyChanged, leaving views showing the earlier time.
        dataTime = value;
        this.RaisePropertyChanged("DataTime");
      }
    }

    /// <summary>
    /// 当前电流
    /// </summary>
    private double current = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.Current"/>
    public double Current
    {
      get { return current; }
      set
      {
        current = value;
        // No sign or range rule is applied; the current is stored exactly as supplied.
        this.RaisePropertyChanged("Current");
      }
    }
    /// <summary>
    /// 当前总压
    /// </summary>
    private double totalVoltage = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.TotalVoltage"/>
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
    /// <inheritdoc cref="AddFaultBatteryDataModel.RemainingCapacity"/>
    public double RemainingCapacity
    {
      get { return remainingCapacity; }
      set
      {
        remainingCapacity = value;
        // Remaining and full capacity are not compared; a remaining value above the full value is
        // kept as is.
        this.RaisePropertyChanged("RemainingCapacity");
      }
    }

    /// <summary>
    /// 满充容量
    /// </summary>
    private double fullCapacity = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.FullCapacity"/>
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
    /// 最大电压
    /// </summary>
    private double singleMaxVoltage = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.SingleMaxVoltage"/>
    public double SingleMaxVoltage
    {
      get { return singleMaxVoltage; }
      set
      {
        singleMaxVoltage = value;
        // The maximum and minimum cell voltages are independent; a maximum below the minimum is
        // stored without complaint, and neither is derived from per-cell data.
        this.RaisePropertyChanged("SingleMaxVoltage");
      }
    }

    /// <summary>
    /// 最小电压
    /// </summary>
    private double singleMinVoltage = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.SingleMinVoltage"/>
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
    /// 最大温度
    /// </summary>
    private double singleMaxTemp = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.SingleMaxTemp"/>
    public double SingleMaxTemp
    {
      get { return singleMaxTemp; }
      set
      {
        singleMaxTemp = value;
        // Like the voltages, the temperature extremes are set separately and are not checked
        // against each other or against MOSTemp and EnvTemp.
        this.RaisePropertyChanged("SingleMaxTemp");
      }
    }

    /// <summary>
    /// 最小温度
    /// </summary>
    private double singleMinTemp = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.SingleMinTemp"/>
    public double SingleMinTemp
    {
      get { return singleMinTemp; }
      set
      {
        singleMinTemp = value;
        this.RaisePropertyChanged("SingleMinTemp");
      }
    }

    /// <summary>
    /// MOS温度
    /// </summary>
    private double mosTemp = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.MOSTemp"/>
    public double MOSTemp
    {
      get { return mosTemp; }
      set
      {
        mosTemp = value;
        this.RaisePropertyChanged("MOSTemp");
      }
    }

    /// <summary>
    /// 环境温度
    /// </summary>
    private double envTemp = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.EnvTemp"/>
    public double EnvTemp
    {
      get { return envTemp; }
      set
      {
        envTemp = value;
        // Ambient temperature has no relation to the cell or MOS temperatures in this class; each
        // is written on its own.
        this.RaisePropertyChanged("EnvTemp");
      }
    }

    /// <summary>
    /// 事件类型
    /// </summary>
    public int eventType = 0;
    /// <inheritdoc cref="AddFaultBatteryDataModel.EventType"/>
    public int EventType
    {
      get { return eventType; }
      set
      {
        // An int with no range check; nothing here links its value to which of the ten event slots
        // are filled.
        eventType = value;
        this.RaisePropertyChanged("EventType");
      }
    }

    /// <summary>
    /// 事件1
    /// </summary>
    public string event1 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event1"/>
    public string Event1
    {
      get { return event1; }
      set
      {
        // Any string replaces the "0x00" default, including empty text or null, since the setter
        // does no validation.
        event1 = value;
        this.RaisePropertyChanged("Event1");
      }
    }

    /// <summary>
    /// 事件2
    /// </summary>
    public string event2 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event2"/>
    public string Event2
    {
      get { return event2; }
      set
      {
        event2 = value;
        this.RaisePropertyChanged("Event2");
      }
    }

    /// <summary>
    /// 事件3
    /// </summary>
    public string event3 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event3"/>
    public string Event3
    {
      get { return event3; }
      set
      {
        event3 = value;
        this.RaisePropertyChanged("Event3");
      }
    }

    /// <summary>
    /// 事件4
    /// </summary>
    public string event4 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event4"/>
    public string Event4
    {
      get { return event4; }
      set
      {
        event4 = value;
        this.RaisePropertyChanged("Event4");
      }
    }

    /// <summary>
    /// 事件5
    /// </summary>
    public string event5 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event5"/>
    public string Event5
    {
      get { return event5; }
      set
      {
        // Every slot follows the same pattern of field, property and name string; a new slot needs
        // all three, with the string matching the property name.
        event5 = value;
        this.RaisePropertyChanged("Event5");
      }
    }

    /// <summary>
    /// 事件6
    /// </summary>
    public string event6 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event6"/>
    public string Event6
    {
      get { return event6; }
      set
      {
        event6 = value;
        this.RaisePropertyChanged("Event6");
      }
    }

    /// <summary>
    /// 事件7
    /// </summary>
    public string event7 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event7"/>
    public string Event7
    {
      get { return event7; }
      set
      {
        event7 = value;
        this.RaisePropertyChanged("Event7");
      }
    }

    /// <summary>
    /// 事件8
    /// </summary>
    public string event8 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event8"/>
    public string Event8
    {
      get { return event8; }
      set
      {
        event8 = value;
        this.RaisePropertyChanged("Event8");
      }
    }

    /// <summary>
    /// 事件9
    /// </summary>
    public string event9 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event9"/>
    public string Event9
    {
      get { return event9; }
      set
      {
        event9 = value;
        this.RaisePropertyChanged("Event9");
      }
    }

    /// <summary>
    /// 事件10
    /// </summary>
    public string event10 = "0x00";
    /// <inheritdoc cref="AddFaultBatteryDataModel.Event10"/>
    public string Event10
    {
      get { return event10; }
      set
      {
        // The last of the ten fixed slots; the count is set by these declarations rather than by a
        // collection.
        event10 = value;
        this.RaisePropertyChanged("Event10");
      }
    }
  }
}
