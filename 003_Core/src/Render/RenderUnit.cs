using Honeybee.UI;
using System;
using UnitsNet;
using static Honeybee.UI.Units;

namespace Core.Render
{
    /// <summary>
    /// Create a unit object to convert base unit to display unit
    /// </summary>
    public class RenderUnit
    {
        public string Title { get; private set; }

        /// <summary>
        /// Get unit abbreviation based on current configuration
        /// </summary>
        public string Unit { get => GetDisplayUnitAbbreviation(); }

        /// <summary>
        /// Base unit in which the value is presented in Honeybee-Schema
        /// </summary>
        public Enum BaseUnit { get; private set; }

        /// <summary>
        /// Unit type used to look up the custom display unit
        /// </summary>
        public UnitType UnitType { get; private set; }

        private string _displayUnitAbbreviation;

        public RenderUnit(string title, Enum baseUnit, UnitType unitType)
        {
            Title = title;
            // A null base unit marks a fixed-label unit; ToUnitValue then returns values
            // unchanged.
            BaseUnit = baseUnit == null ? null : ToUnitsNetEnum(baseUnit);
            UnitType = unitType;
        }

        /// <summary>
        /// Chains with UnitType.Undefined so GetDisplayUnitAbbreviation returns the given
        /// abbreviation instead of looking up a setting.
        /// </summary>
        public RenderUnit(string title, string unitAbbreviation) : this(title, null, UnitType.Undefined)
        {
            Title = title;
            _displayUnitAbbreviation = unitAbbreviation;
        }

        /// <summary>
        /// Return unit abbreviation based on current display unit configuration.
        /// For example, a customized area unit could be: ft^2, m^2, etc
        /// </summary>
        private string GetDisplayUnitAbbreviation()
        {
            // undefined type, return unit abbreviation
            if (UnitType == UnitType.Undefined)
                return _displayUnitAbbreviation;

            // The display unit is read on every call, so a change to the unit settings shows
            // without rebuilding this object.
            Enum displayEnum = GetDisplayUnit();
            // UnitsNet looks up abbreviations by enum type plus integer value, not by the enum
            // itself.
            var underlyingType = System.Convert.ToInt32(displayEnum);

            var type = displayEnum.GetType();

            // Return abbreviation e.g. "m^2"
            var abbreviation = UnitAbbreviationsCache.Default
                .GetDefaultAbbreviation(type, underlyingType, null);
            return abbreviation;
        }

        /// <summary>
        /// Convert value from base unit to current custom display unit
        /// </summary>
        public double ToUnitValue(double value)
        {
            // Fixed-label units have no base unit, so values pass through as given.
            if (BaseUnit == null)
                return value;

            Enum displayEnum = GetDisplayUnit();
            return Units.ConvertValueWithUnits(value, BaseUnit, displayEnum);
        }

        /// <summary>
        /// Get the custom display unit enum from the current unit settings
        /// </summary>
        private Enum GetDisplayUnit()
        {
            // If the unit type has no entry, displayEnum stays null and that null is passed on to
            // the conversion helper.
            Units.CustomUnitSettings.TryGetValue(UnitType, out Enum displayEnum);
            displayEnum = ToUnitsNetEnum(displayEnum);
            return displayEnum;
        }

        private static Enum ToUnitsNetEnum(Enum inputEnum)
        {
            return Units.ToUnitsNetEnum(inputEnum);
        }
    }
}
