/*
 * Keeps the default display units for six UnitsNet quantity kinds (voltage, current, power,
 * temperature, ratio and charge), plus a significant-digit count, all with change notification. A
 * dictionary keyed by unit enum type maps each kind to a delegate that reads the current default
 * property, so GetDefaultUnit reflects the latest setting. ConvertUnit re-expresses a quantity in
 * its default unit, and ConvertValue builds a fresh quantity of the same kind from a raw number.
 * UnitListItems and CurrentUnitListItem supply the selectable units for a kind and the unit a
 * value currently uses. Any value outside the six kinds causes an ArgumentException.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using UnitsNet;
using UnitsNet.Units;

namespace LorlaTec.Model
{
    public class SettingsManager : ObservableObject
    {
      
        /// <summary>
        /// Starts with volt, ampere, watt, degree Celsius, percent and milliampere-hour, the same
        /// units ConvertValue uses for new quantities.
        /// </summary>
        public SettingsManager()
        {
            DefaultElectricPotentialUnit = ElectricPotentialUnit.Volt;
            DefaultElectricCurrentUnit = ElectricCurrentUnit.Ampere;
            DefaultPowerUnit = PowerUnit.Watt;
            DefaultTemperatureUnit = TemperatureUnit.DegreeCelsius;
            DefaultRatioUnit = RatioUnit.Percent;
            DefaultElectricChargeUnit = ElectricChargeUnit.MilliampereHour;
           // The lambdas read the properties when they are invoked and do not capture these
           // initial values. A later change to, say, DefaultPowerUnit is therefore picked up
           // without rebuilding the dictionary.
           _defaultUnitProviders = new Dictionary<Type, Func<Enum>>
            {
                { typeof(ElectricPotentialUnit), () => DefaultElectricPotentialUnit},
                { typeof(ElectricCurrentUnit), () => DefaultElectricCurrentUnit},
                { typeof(PowerUnit), () => DefaultPowerUnit},
                { typeof(TemperatureUnit), () => DefaultTemperatureUnit},
                { typeof(RatioUnit), () => DefaultRatioUnit},
                { typeof(ElectricChargeUnit), () => DefaultElectricChargeUnit}
            };
        }

        /// <summary>
        /// Has exactly six keys, the unit enum types; any other type makes GetDefaultUnit return
        /// null.
        /// </summary>
        private readonly Dictionary<Type, Func<Enum>> _defaultUnitProviders;

        private ElectricPotentialUnit _defaultElectricPotentialUnit;
        /// <summary>
        /// 电压默认单位
        /// </summary>
        public ElectricPotentialUnit DefaultElectricPotentialUnit
        {
            get { return _defaultElectricPotentialUnit; }
            // Set raises PropertyChanged only when the unit actually changes, and the same applies
            // to the other default-unit properties.
            set { Set(() => DefaultElectricPotentialUnit, ref _defaultElectricPotentialUnit, value); }
        }

        private ElectricCurrentUnit _defaultElectricCurrentUnit;
        /// <summary>
        /// 电流默认单位
        /// </summary>
        public ElectricCurrentUnit DefaultElectricCurrentUnit
        {
            get { return _defaultElectricCurrentUnit; }
            set { Set(() => DefaultElectricCurrentUnit, ref _defaultElectricCurrentUnit, value); }
        }

        private PowerUnit _defaultPowerUnit;
        /// <summary>
        /// 功率默认单位
        /// </summary>
        public PowerUnit DefaultPowerUnit
        {
            get { return _defaultPowerUnit; }
            set { Set(() => DefaultPowerUnit, ref _defaultPowerUnit, value); }
        }

        private TemperatureUnit _defaultTemperatureUnit;
        /// <summary>
        /// 电池温度默认单位
        /// </summary>
        public TemperatureUnit DefaultTemperatureUnit
        {
            get { return _defaultTemperatureUnit; }
            set { Set(() => DefaultTemperatureUnit, ref _defaultTemperatureUnit, value); }
        }

        private RatioUnit _defaultRatioUnit;
        /// <summary>
        /// 比例默认单位
        /// </summary>
        public RatioUnit DefaultRatioUnit
        {
            get { return _defaultRatioUnit; }
            set { Set(() => DefaultRatioUnit, ref _defaultRatioUnit, value); }
        }

        private ElectricChargeUnit _defaultElectricChargeUnit;
        /// <summary>
        /// 容量默认单位
        /// </summary>
        public ElectricChargeUnit DefaultElectricChargeUnit
        {
            get => _defaultElectricChargeUnit;
            set => Set(() => DefaultElectricChargeUnit, ref _defaultElectricChargeUnit, value);
        }

        /// <summary>
        /// Chooses the case by the value's runtime type, takes the default unit for the type of its
        /// Unit enum and converts with ToUnit. For example, 3700 millivolts with a volt default
        /// becomes 3.7 volts. A null value matches no type pattern and so also throws the
        /// ArgumentException.
        /// </summary>
        public object ConvertUnit(object value, double? data)
        {
            IComparable result;
            switch (value)
            {
                case ElectricPotential ep:
                    // Unit.GetType() yields the enum type, here ElectricPotentialUnit, which is
                    // one of the dictionary's keys, so the lookup finds a provider.
                    result = ep.ToUnit((ElectricPotentialUnit)GetDefaultUnit(ep.Unit.GetType()));
                    break;
                case ElectricCurrent ec:
                    result = ec.ToUnit((ElectricCurrentUnit)GetDefaultUnit(ec.Unit.GetType()));
                    break;
                case Power power:
                    result = power.ToUnit((PowerUnit)GetDefaultUnit(power.Unit.GetType()));
                    break;
                case Temperature temperature:
                    result = temperature.ToUnit((TemperatureUnit)GetDefaultUnit(temperature.Unit.GetType()));
                    break;
                case UnitsNet.Ratio ratio:
                    result = ratio.ToUnit((RatioUnit)GetDefaultUnit(ratio.Unit.GetType()));
                    break;
                case ElectricCharge ele:
                    result = ele.ToUnit((ElectricChargeUnit)GetDefaultUnit(ele.Unit.GetType()));
                    break;
                default:
                    throw new ArgumentException("Expected value of type UnitsNet.IQuantity.", nameof(value));
            }
            return result;
        }

        /// <summary>
        /// Uses value only to pick the quantity kind and discards its magnitude and unit. The new
        /// quantity is built from data in fixed units, not the configured defaults: a Temperature
        /// value with data 25 gives 25 °C even if Fahrenheit is the default. A null data returns
        /// null.
        /// </summary>
        public object ConvertValue(object value, double? data)
        {
            IComparable result = default;
            switch (value)
            {
                case ElectricPotential voltage:
                    result = data.HasValue ? (IComparable)new ElectricPotential(data.Value, ElectricPotentialUnit.Volt) : null;
                    break;
                case ElectricCurrent current:
                    result = data.HasValue ? (IComparable)new ElectricCurrent(data.Value, ElectricCurrentUnit.Ampere) : null;
                    break;
                case Power power:
                    // Power takes a decimal here, so the double is cast. A NaN, an infinity or a
                    // magnitude beyond decimal's range throws OverflowException.
                    result = data.HasValue ? (IComparable)new Power((decimal)data.Value, PowerUnit.Watt) : null;
                    break;
                case Temperature temperature:
                    result = data.HasValue ? (IComparable)new Temperature(data.Value, TemperatureUnit.DegreeCelsius) : null;
                    break;
                case UnitsNet.Ratio ratio:
                    result = data.HasValue ? (IComparable)new UnitsNet.Ratio(data.Value, RatioUnit.Percent) : null;
                    break;
                case ElectricCharge ele:
                    result = data.HasValue ? (IComparable)new ElectricCharge(data.Value, ElectricChargeUnit.MilliampereHour) : null;
                    break;
                default:
                    throw new ArgumentException("Expected value of type UnitsNet.IQuantity.", nameof(value));
            }
            return result;
        }
        /// <summary>
        /// Returns the current default as a boxed enum, or null for an unregistered type such as
        /// typeof(LengthUnit).
        /// </summary>
        public Enum GetDefaultUnit(Type unitType)
        {
            return _defaultUnitProviders.TryGetValue(unitType, out var provider) ? provider() : null;
        }

        /// <summary>
        /// Starts at 1; this class only stores it and raises change notification.
        /// </summary>
        private int _significantDigits = 1;
        public int SignificantDigits
        {
            get => _significantDigits;
            set => Set(() => SignificantDigits, ref _significantDigits, value);
        }

        /// <summary>
        /// Builds the full unit list for the kind, then returns the entry whose UnitEnumValue text
        /// equals the value's unit name, or null if none matches. Unsupported values already throw
        /// inside UnitListItems, before the switch below runs.
        /// </summary>
        public UnitListItem CurrentUnitListItem(IComparable value)
        {
            try
            {
                var units = UnitListItems(value);
                string unitString;
                switch (value)
                {
                    case ElectricPotential voltage:
                        unitString = voltage.Unit.ToString();
                        break;
                    case ElectricCurrent current:
                        unitString = current.Unit.ToString();
                        break;
                    case Power power:
                        unitString = power.Unit.ToString();
                        break;
                    case Temperature temperature:
                        unitString = temperature.Unit.ToString();
                        break;
                    case UnitsNet.Ratio ratio:
                        unitString = ratio.Unit.ToString();
                        break;
                    case ElectricCharge ele:
                        unitString = ele.Unit.ToString();
                        break;
                    default:
                        throw new ArgumentException("Expected value of type UnitsNet.IQuantity.", nameof(value));
                }
                return units.FirstOrDefault(c => c.UnitEnumValue.ToString() == unitString);
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown with throw;, so the
                // original stack trace is kept.
                Console.WriteLine(e);
                throw;
            }
            
        }

        /// <summary>
        /// Maps every unit UnitsNet lists for the value's kind to a UnitListItem, so only the type
        /// of value matters: any ElectricCharge gives the charge units. Each call builds a new
        /// collection, so results from separate calls are distinct instances.
        /// </summary>
        public ReadOnlyObservableCollection<UnitListItem> UnitListItems(IComparable value)
        {
            try
            {
                switch (value)
                {                    
                    case ElectricPotential _:
                        return ToReadOnly(ElectricPotential.Units.Select(u => new UnitListItem(u)));
                    case ElectricCurrent _:
                        return ToReadOnly(ElectricCurrent.Units.Select(u => new UnitListItem(u)));
                    case Power _:
                        return ToReadOnly(Power.Units.Select(u => new UnitListItem(u)));
                    case Temperature _:
                        return ToReadOnly(Temperature.Units.Select(u => new UnitListItem(u)));
                    case UnitsNet.Ratio _:
                        return ToReadOnly(UnitsNet.Ratio.Units.Select(u => new UnitListItem(u)));
                    case ElectricCharge _:
                        return ToReadOnly(ElectricCharge.Units.Select(u => new UnitListItem(u)));
                    default:
                        throw new ArgumentException("Expected value of type UnitsNet.IQuantity.", nameof(value));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Copies the items into a private ObservableCollection and wraps it. Because nothing else
        /// holds the inner collection, the returned view never changes.
        /// </summary>
        private static ReadOnlyObservableCollection<T> ToReadOnly<T>(IEnumerable<T> items)
        {
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(items));
        }
    }
}
