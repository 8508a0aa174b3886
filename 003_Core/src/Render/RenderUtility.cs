using System.Collections.Generic;
using static Honeybee.UI.Units;

namespace Core.Render
{
    public static class RenderUtility
    {

        /// <summary>
        /// Room property to legend title and unit. Properties without an entry have no unit here,
        /// so callers must check for a missing key.
        /// </summary>
        public static Dictionary<CustomRoomProperties, RenderUnit> CustomRoomPropDiscription = new Dictionary<CustomRoomProperties, RenderUnit>
        {
            { CustomRoomProperties.EnergyElectricEquipment, new RenderUnit("Energy - Electric Equipment", HeatFluxUnit.WattPerSquareMeter, UnitType.HeatFlux) },
            { CustomRoomProperties.EnergyGasEquipment, new RenderUnit("Energy - Gas Equipment", HeatFluxUnit.WattPerSquareMeter, UnitType.HeatFlux) },
            { CustomRoomProperties.EnergyInfiltration, new RenderUnit("Energy - Infiltration/ExteriorArea", VolumeFlowPerAreaUnit.CubicMeterPerSecondPerSquareMeter, UnitType.VolumeFlowPerArea) },
            { CustomRoomProperties.EnergyLighting, new RenderUnit("Energy - Lighting", HeatFluxUnit.WattPerSquareMeter, UnitType.HeatFlux) },
            { CustomRoomProperties.EnergyPeople, new RenderUnit("Energy - People/Area", ReciprocalAreaUnit.PerSquareMeter, UnitType.ReciprocalArea) },
            { CustomRoomProperties.EnergyAreaPeople, new RenderUnit("Energy - Area/People", AreaUnit.SquareMeter, UnitType.Area) },
            { CustomRoomProperties.EnergyServiceHotWater, new RenderUnit("Energy - Service Hot Water Flow [L/h]", ReciprocalAreaUnit.PerSquareMeter, UnitType.ReciprocalArea) },
            { CustomRoomProperties.EnergyProcess, new RenderUnit("Energy - Process load", HeatFluxUnit.WattPerSquareMeter, UnitType.HeatFlux) },

            { CustomRoomProperties.EnergyVentilationPerArea, new RenderUnit("Energy - Ventilation/FloorArea", VolumeFlowPerAreaUnit.CubicMeterPerSecondPerSquareMeter, UnitType.VolumeFlowPerArea) },
            { CustomRoomProperties.EnergyVentilationPerPerson, new RenderUnit("Energy - Ventilation/Person", VolumeFlowUnit.CubicMeterPerSecond, UnitType.VolumeFlow) },
            { CustomRoomProperties.EnergyVentilationPerZone, new RenderUnit("Energy - Ventilation/Zone", VolumeFlowUnit.CubicMeterPerSecond, UnitType.VolumeFlow) },
            { CustomRoomProperties.EnergyVentilationACH, new RenderUnit("Energy - Ventilation/Volume", "[ACH]") },
        };

        /// <summary>
        /// Face property to legend title and unit. Empty abbreviations mark unitless ratios, so the
        /// title shows without brackets.
        /// </summary>
        private static Dictionary<CustomFaceProperties, RenderUnit> _customFacePropDiscription = new Dictionary<CustomFaceProperties, RenderUnit>
        {
            { CustomFaceProperties.EnergyRValue, new RenderUnit("Energy - R-Value", ThermalResistanceUnit.SquareMeterKelvinPerWatt, UnitType.ThermalResistance) },
            { CustomFaceProperties.EnergyUValue, new RenderUnit("Energy - U-Value", HeatTransferCoefficientUnit.WattPerSquareMeterKelvin, UnitType.HeatTransferCoefficient) },
            { CustomFaceProperties.EnergyUFactor, new RenderUnit("Energy - U-Factor", HeatTransferCoefficientUnit.WattPerSquareMeterKelvin, UnitType.HeatTransferCoefficient) },
            { CustomFaceProperties.EnergySHGC, new RenderUnit("Energy - SHGC [Unshaded]", "") },
            { CustomFaceProperties.EnergyTSolar, new RenderUnit("Energy - Solar Transmitance [Unshaded]", "") },
        };
        /// <summary>
        /// Read-only getter, but the dictionary it returns can still be changed by callers.
        /// </summary>
        public static Dictionary<CustomFaceProperties, RenderUnit> CustomFacePropDiscription { get => _customFacePropDiscription; }

    }
}
