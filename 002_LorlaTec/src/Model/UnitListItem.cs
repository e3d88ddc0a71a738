using System;
using UnitsNet;
using UnitsNet.Units;

namespace LorlaTec.Model
{
    /// <summary>
    /// One unit offered in a unit list: the unit's enum value and its abbreviation (mV, A, W…).
    /// </summary>
    public class UnitListItem
    {
        public Enum UnitEnumValue { get; }

        public string Abbreviation => UnitAbbreviationsCache.Default.GetDefaultAbbreviation(UnitEnumValue.GetType(), Convert.ToInt32(UnitEnumValue));

        private UnitListItem(Enum unit)
        {
            UnitEnumValue = unit;
        }

        public UnitListItem(ElectricPotentialUnit unit) : this((Enum)unit) { }
        public UnitListItem(ElectricCurrentUnit unit) : this((Enum)unit) { }
        public UnitListItem(PowerUnit unit) : this((Enum)unit) { }
        public UnitListItem(TemperatureUnit unit) : this((Enum)unit) { }
        public UnitListItem(RatioUnit unit) : this((Enum)unit) { }
        public UnitListItem(ElectricChargeUnit unit) : this((Enum)unit) { }
    }
}
