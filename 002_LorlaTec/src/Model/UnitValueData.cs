/*
 * Holds one configuration entry: a title resource key, a value to write, and a read value. The
 * read value is either plain text or a number, or a UnitsNet quantity in the entry's default unit.
 * The unit passed to the constructor decides which: UnitTypEnum.String and UnitTypEnum.Int keep
 * the read value in _readValue, and any other unit keeps it as a quantity in ReadData. A device
 * value assigned to ReadValue becomes a quantity through ConvertValue, and the ReadValue getter
 * reads it back through the quantity's Value. The unit-list helpers turn that quantity's unit into
 * an abbreviation, and the visibility properties collapse whenever there is nothing to show. Only
 * TitleKey, ReadValue and WriteValue are serialized; every other public property is JsonIgnore.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using UnitsNet;
using UnitsNet.Units;

namespace LorlaTec.Model
{
    /// <summary>
    /// 用于[段位换算].配置使用的类
    /// </summary>
    public class UnitValueData : ObservableObject
    {
        /// <summary>
        /// Fixed at construction as true for any unit other than String and Int; it decides where
        /// the read value is stored.
        /// </summary>
        private bool _isUnitType;
        private object _readValue = null;
        private object _readData = null;
        private object _writeValue = null;
        private Enum _currentUnit;
        private Enum _defaultUnit;
        private string _titleKey = null;
        private Visibility _writeValueVisibility;
        /// <summary>
        /// Visibility's default value is Visible, so these fields show their element once the
        /// matching condition holds, unless they have been set otherwise.
        /// </summary>
        private Visibility _unitVisibility;
        private Visibility _readValueVisibility;

        /// <summary>
        /// Leaves DefaultUnit, CurrentUnit and ReadData null, so reading ReadValue on such an
        /// instance takes the default branch and fails on the dynamic access to a null ReadData.
        /// </summary>
        public UnitValueData()
        {
        }

        public UnitValueData(Enum  defaultUnit) : this()
        {
            this.DefaultUnit = defaultUnit;
            this.CurrentUnit = defaultUnit;
            // For example, passing UnitTypEnum.String gives false, while passing a UnitsNet unit
            // enum gives true.
            this.IsUnitType = (!defaultUnit.Equals(UnitTypEnum.String) && !defaultUnit.Equals(UnitTypEnum.Int));
            if (this.IsUnitType)
            {
                // Seeds ReadData with a zero quantity in the default unit, so ReadValue,
                // ReadValueVisibility and CurrentUnitString work before any value has been read.
                this.ReadData = ConvertValue(0);
            }
        }

        /// <summary>
        /// UnitValueData构造方法
        /// </summary>
        /// <param name="titleKey">标题Key,获取标题使用</param>
        /// <param name="defaultUnit">默认单位枚举</param>
        /// <param name="writeValue">写值</param>
        /// <param name="readValue">读值,单位为默认单位</param>
        public UnitValueData(string titleKey, Enum defaultUnit, object writeValue = null, object readValue = null):this(defaultUnit)
        {
            this.TitleKey = titleKey;
            // The WriteValue setter ignores null, so omitting writeValue leaves _writeValue null.
            this.WriteValue = writeValue;
            if (!this.IsUnitType)
            {
                // For unit types the readValue argument is not used, and ReadData keeps the zero
                // quantity from the chained constructor.
                ReadValue = readValue;
            }
        }

        /// <summary>
        /// 判断读取的值和写入的值是否一致
        /// 用于处理调试视图中出现有时候转换出的值和能实际读取到的值不一致。手动转换出来的只保留2~3位小数，使用HEX方式读取出来的值保留较多的小数位数。
        /// </summary>
        [JsonIgnore]
        public bool IsReadWriteValueCheck
        {
            // This compares text, not numbers, so 3.6 and 3.60 count as equal, but a read 3.6001
            // and a written 3.6 do not. If ReadValue or WriteValue is null, they do not match.
            get { return ReadValue != null && WriteValue != null && ReadValue.ToString() == WriteValue.ToString(); }
        }
        /// <summary>
        /// 是否为单位数值,默认为false。
        /// </summary>
        [JsonIgnore]
        public bool IsUnitType
        {
            get { return _isUnitType; }
            set { Set(() => IsUnitType, ref _isUnitType, value); }
        }

        /// <summary>
        /// 方法转换后的读值,用于界面显示
        /// </summary>
        public object ReadValue
        {
            
            get
            {
                // DefaultUnit is an Enum reference, so each case pattern matches on the boxed enum
                // value.
                switch (DefaultUnit)
                {
                    case UnitTypEnum.String:
                        return this._readValue ;
                    case UnitTypEnum.Int:
                        return this._readValue;
                    default:
                        // dynamic binds Value at runtime on whatever quantity type ReadData holds.
                        // A null ReadData throws a runtime binder exception.
                        return ((dynamic)this.ReadData).Value;
                }
            }
            set
            {
                // Null is ignored, so a read value cannot be cleared once it has been set.
                if (value == null) return;
                switch (DefaultUnit)
                {
                    case UnitTypEnum.String:
                        this._readValue = value.ToString();
                        break;
                    case UnitTypEnum.Int:
                        this._readValue = Convert.ToDouble(value);
                        break;
                    default:
                        // Wraps the number in a new quantity of DefaultUnit; for example, 3.6
                        // becomes a quantity with Value 3.6 in that unit.
                        this.ReadData =ConvertValue(Convert.ToDouble(value));
                        break;
                }
               
                // The ReadValue setter raises these three changes itself, because setting ReadData
                // only notifies "ReadData".
                RaisePropertyChanged("ReadValue");
                RaisePropertyChanged("ReadValueVisibility");
                RaisePropertyChanged("IsReadWriteValueCheck");
            }
        }

        /// <summary>
        /// 实际从设备中读取到的值。
        /// </summary>
        [JsonIgnore]
        public object ReadData
        {
            get
            {
                
                return this._readData;
            }
            set
            {
                // Raises only ReadData; code that assigns ReadData directly gets no ReadValue or
                // IsReadWriteValueCheck notification.
                Set("ReadData", ref this._readData, value);
            }
        }

        /// <summary>
        /// 写值,用于界面显示
        /// </summary>
        public object WriteValue
        {
            get
            {
               
                return _writeValue;
            }
            set
            {
                if (value == null) return;
                // MVVM Light's Set returns true only when the value actually changed, so the match
                // flag is re-raised only on a real change.
                if (Set(() => WriteValue, ref _writeValue, value))
                {
                    RaisePropertyChanged("IsReadWriteValueCheck");
                }
            }
        }
        /// <summary>
        /// 当前值的单位
        /// </summary>
        [JsonIgnore]
        public Enum CurrentUnit
        {
            get { return _currentUnit; }
            set { Set(() => CurrentUnit, ref _currentUnit, value); }
        }

        /// <summary>
        /// 默认单位 
        /// </summary>
        [JsonIgnore]
        public Enum DefaultUnit
        {
            get { return _defaultUnit; }
            set { Set(() => DefaultUnit, ref _defaultUnit, value); }
        }
        
        /// <summary>
        /// 当前标题
        /// </summary>
        [JsonIgnore]
        public string Title{
            // Looks up the text on every read, so it follows the current resource lookup.
            // TitleKey's setter does not raise a change for Title.
            get { return Common.GlobalMaster.GetStringResourceByKey(TitleKey); }
        }
        /// <summary>
        /// 标题的资源Key,保存文件中使用该属性,避免多语言时影响
        /// </summary>
        public string TitleKey
        {
            get { return _titleKey; }
            set { Set(() => TitleKey, ref _titleKey, value); }
        }
        
        /// <summary>
        /// 为了配置项保存时保存Unit.Name,下位机可能有使用显示.
        /// </summary>
        [JsonIgnore]
        public string CurrentUnitString
        {
            get
            {
                // Dispatches dynamically on ReadData's runtime quantity type, so the abbreviation
                // is taken from ReadData's own unit, not from CurrentUnit. If no list item is
                // found, CurrentUnitListItem returns null and the .Abbreviation access throws.
                return CurrentUnitListItem((dynamic)ReadData).Abbreviation;
            }
        }

        /// <summary>
        /// 写值可见性
        /// </summary>
        [JsonIgnore]
        public Visibility WriteValueVisibility
        {
            get
            {
                // Visibility depends on WriteValue, but the WriteValue setter does not raise a
                // change for this property.
                if (WriteValue != null)
                {
                    return _writeValueVisibility;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set { Set(() => WriteValueVisibility, ref _writeValueVisibility, value); }
        }
        /// <summary>
        /// 单位可见性
        /// </summary>
        [JsonIgnore]
        public Visibility UnitVisibility
        {
            get
            {
                if (IsUnitType)
                {
                    return _unitVisibility;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set { Set(() => UnitVisibility, ref _unitVisibility, value); }
        }
        /// <summary>
        /// 读值可见性
        /// </summary>
        [JsonIgnore]
        public Visibility ReadValueVisibility
        {
            get
            {
                if (ReadValue != null)
                {
                    return _readValueVisibility;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set { Set(() => ReadValueVisibility, ref _readValueVisibility, value); }
        }


        /// <summary>
        /// 获取对应UnitsNet的类型列表中可以使用的单位
        /// Value为实际从设备转换出来.CurrValue的值
        /// </summary>
       

        private UnitListItem CurrentUnitListItem(IComparable value)
        {
            try
            {
                var uList = UnitListItems(value);
                string unit;

                switch (value)
                {
                    case ElectricPotential eleUnit:
                        unit = eleUnit.Unit.ToString();
                        break;
                    case ElectricCurrent eleUnit:
                        unit = eleUnit.Unit.ToString();
                        break;
                    case Power eleUnit:
                        unit = eleUnit.Unit.ToString();
                        break;
                    case Temperature eleUnit:
                        unit = eleUnit.Unit.ToString();
                        break;
                    case Ratio eleUnit:
                        unit = eleUnit.Unit.ToString();
                        break;
                    case ElectricCharge eleUnit:
                        unit = eleUnit.Unit.ToString();
                        break;
                    default:
                        throw new ArgumentException("Expected value of type UnitsNet.IQuantity.", nameof(value));
                }

                // Matches by enum name text; if nothing matches, FirstOrDefault gives null.
                return uList.FirstOrDefault(c => c.UnitEnumValue.ToString() == unit);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return null;

        }


        /// <summary>
        /// Builds a new read-only list of every unit of the quantity's type on each call. Other
        /// types return null, and any exception is logged and rethrown.
        /// </summary>
        private ReadOnlyObservableCollection<UnitListItem> UnitListItems(IComparable value)
        {
            try
            {
               
                
                switch (value)
                {
                    case ElectricPotential eleUnit:
                        return ToReadOnly(ElectricPotential.Units
                            .Select(u => new UnitListItem(u)));
                    case ElectricCurrent electricCurrent:
                        return ToReadOnly(ElectricCurrent.Units
                            .Select(u => new UnitListItem(u)));
                    case Power power:
                        return   ToReadOnly(Power.Units
                            .Select(u => new UnitListItem(u)));
                    case Temperature temperature:
                        return ToReadOnly(Temperature.Units
                            .Select(u => new UnitListItem(u)));
                    case Ratio ratio:
                        return ToReadOnly(Ratio.Units
                            .Select(u => new UnitListItem(u)));
                    case ElectricCharge electricCharge:
                        return ToReadOnly(ElectricCharge.Units
                            .Select(u => new UnitListItem(u)));
                    default:
                        return null;
                }
              
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }

        }
       
       

        private  object ConvertUnit()
        {
            (ReadData as IQuantity).ToUnit(CurrentUnit);
            // The result is a new quantity in CurrentUnit; ReadData itself is left unchanged. A
            // ReadData that is not an IQuantity makes the as-cast null, and the call throws.
            return (ReadData as IQuantity).ToUnit(CurrentUnit);
        }

        /// <summary>
        /// 将设备中运算出来的值,转换到对应类型
        /// <param name="data">从设备转换出来的数据</param>
        /// </summary>
        private object ConvertValue( double? data)
        {
            // A null data makes .Value throw InvalidOperationException. UnitsNet's Quantity.From
            // picks the quantity type from the unit enum, so DefaultUnit must be a UnitsNet unit;
            // the constructors call this only when IsUnitType is true.
            return Quantity.From((QuantityValue)(data.Value), DefaultUnit);
        }
        private ReadOnlyObservableCollection<T> ToReadOnly<T>(IEnumerable<T> items)
        {
            // Copies the items into a fresh ObservableCollection, so callers cannot change the
            // list behind the read-only wrapper.
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(items));
        }
      
      
       
       

       
    }
}
