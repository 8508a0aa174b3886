// Stand-in for Honeybee.UI (a library of Eto dialogs): display units and their conversion through UnitsNet. Working part, see README.
using System;
using System.Collections.Generic;
using UN = UnitsNet.Units;

namespace Honeybee.UI
{
    /// <summary>Display unit settings: unit kinds, the units offered for each, and conversion of values between them.</summary>
    public static class Units
    {
        /// <summary>Kinds of quantity a value may have.</summary>
        public enum UnitType
        {
            Undefined,
            Length,
            Area,
            Volume,
            HeatFlux,
            VolumeFlowPerArea,
            VolumeFlow,
            ReciprocalArea,
            HeatTransferCoefficient,
            ThermalResistance,
        }

        /// <summary>Length units (named as the CAD host's units).</summary>
        public enum LengthUnit
        {
            Meters,
            Millimeters,
            Centimeters,
            Feet,
            Inches,
        }

        /// <summary>Area units; SquareMeter and SquareMeters are the same unit.</summary>
        public enum AreaUnit
        {
            SquareMeter,
            SquareMeters = SquareMeter,
            SquareMillimeters,
            SquareCentimeters,
            SquareFeet,
            SquareInches,
        }

        /// <summary>Volume units.</summary>
        public enum VolumeUnit
        {
            CubicMeters,
            CubicMillimeters,
            CubicCentimeters,
            CubicFeet,
            CubicInches,
        }

        /// <summary>Heat flux units.</summary>
        public enum HeatFluxUnit
        {
            WattPerSquareMeter,
        }

        /// <summary>Volume flow per area units.</summary>
        public enum VolumeFlowPerAreaUnit
        {
            CubicMeterPerSecondPerSquareMeter,
        }

        /// <summary>Volume flow units.</summary>
        public enum VolumeFlowUnit
        {
            CubicMeterPerSecond,
        }

        /// <summary>Per-area units.</summary>
        public enum ReciprocalAreaUnit
        {
            PerSquareMeter,
        }

        /// <summary>Heat transfer coefficient units.</summary>
        public enum HeatTransferCoefficientUnit
        {
            WattPerSquareMeterKelvin,
        }

        /// <summary>Thermal resistance units.</summary>
        public enum ThermalResistanceUnit
        {
            SquareMeterKelvinPerWatt,
        }

        private static readonly Dictionary<Enum, Enum> _toUnitsNet = new Dictionary<Enum, Enum>
        {
            { LengthUnit.Meters, UN.LengthUnit.Meter },
            { LengthUnit.Millimeters, UN.LengthUnit.Millimeter },
            { LengthUnit.Centimeters, UN.LengthUnit.Centimeter },
            { LengthUnit.Feet, UN.LengthUnit.Foot },
            { LengthUnit.Inches, UN.LengthUnit.Inch },
            { AreaUnit.SquareMeter, UN.AreaUnit.SquareMeter },
            { AreaUnit.SquareMillimeters, UN.AreaUnit.SquareMillimeter },
            { AreaUnit.SquareCentimeters, UN.AreaUnit.SquareCentimeter },
            { AreaUnit.SquareFeet, UN.AreaUnit.SquareFoot },
            { AreaUnit.SquareInches, UN.AreaUnit.SquareInch },
            { VolumeUnit.CubicMeters, UN.VolumeUnit.CubicMeter },
            { VolumeUnit.CubicMillimeters, UN.VolumeUnit.CubicMillimeter },
            { VolumeUnit.CubicCentimeters, UN.VolumeUnit.CubicCentimeter },
            { VolumeUnit.CubicFeet, UN.VolumeUnit.CubicFoot },
            { VolumeUnit.CubicInches, UN.VolumeUnit.CubicInch },
            { HeatFluxUnit.WattPerSquareMeter, UN.HeatFluxUnit.WattPerSquareMeter },
            { VolumeFlowPerAreaUnit.CubicMeterPerSecondPerSquareMeter, UN.VolumeFlowPerAreaUnit.CubicMeterPerSecondPerSquareMeter },
            { VolumeFlowUnit.CubicMeterPerSecond, UN.VolumeFlowUnit.CubicMeterPerSecond },
            { ReciprocalAreaUnit.PerSquareMeter, UN.ReciprocalAreaUnit.InverseSquareMeter },
            { HeatTransferCoefficientUnit.WattPerSquareMeterKelvin, UN.HeatTransferCoefficientUnit.WattPerSquareMeterKelvin },
            { ThermalResistanceUnit.SquareMeterKelvinPerWatt, UN.ThermalResistanceUnit.SquareMeterKelvinPerWatt },
        };

        /// <summary>The display unit chosen for each unit kind (SI by default).</summary>
        public static Dictionary<UnitType, Enum> CustomUnitSettings { get; } = new Dictionary<UnitType, Enum>
        {
            { UnitType.Length, LengthUnit.Meters },
            { UnitType.Area, AreaUnit.SquareMeters },
            { UnitType.Volume, VolumeUnit.CubicMeters },
            { UnitType.HeatFlux, HeatFluxUnit.WattPerSquareMeter },
            { UnitType.VolumeFlowPerArea, VolumeFlowPerAreaUnit.CubicMeterPerSecondPerSquareMeter },
            { UnitType.VolumeFlow, VolumeFlowUnit.CubicMeterPerSecond },
            { UnitType.ReciprocalArea, ReciprocalAreaUnit.PerSquareMeter },
            { UnitType.HeatTransferCoefficient, HeatTransferCoefficientUnit.WattPerSquareMeterKelvin },
            { UnitType.ThermalResistance, ThermalResistanceUnit.SquareMeterKelvinPerWatt },
        };

        /// <summary>The UnitsNet unit for one of the units above; UnitsNet units and null pass through.</summary>
        public static Enum ToUnitsNetEnum(Enum unit)
        {
            if (unit == null || unit.GetType().Namespace == typeof(UN.LengthUnit).Namespace)
                return unit;
            if (_toUnitsNet.TryGetValue(unit, out var unitsNet))
                return unitsNet;
            throw new ArgumentException($"Unit {unit.GetType().Name}.{unit} has no UnitsNet equivalent.");
        }

        /// <summary>Converts a value from one unit to another of the same kind; a null target returns the value unchanged.</summary>
        public static double ConvertValueWithUnits(double value, Enum fromUnit, Enum toUnit)
        {
            var from = ToUnitsNetEnum(fromUnit);
            var to = ToUnitsNetEnum(toUnit);
            if (from == null || to == null || Equals(from, to))
                return value;
            return UnitsNet.UnitConverter.Convert(value, from, to);
        }
    }
}
