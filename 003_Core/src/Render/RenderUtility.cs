/*
 * Holds the tables that describe custom room and face properties and reads a property's raw value
 * from a Honeybee room or face. A value is found by serializing the object to JSON and selecting a
 * dotted path. Energy loads a room lacks fall back to its program type, and a face's R-value or
 * U-value is computed from the construction library. The RenderUnit entries pair each numeric
 * property with a title, a base unit and the unit type used to convert values for display.
 */
using System.Collections.Generic;
using System.Linq;
using HoneybeeSchema;
using Newtonsoft.Json.Linq;
using static Honeybee.UI.Units;

namespace Core.Render
{
    public static class RenderUtility
    {

        /// <summary>
        /// Has entries only for numeric room properties. EnergyVentilationACH has only a fixed
        /// abbreviation and no base unit, so RenderUnit.ToUnitValue returns its values unchanged.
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
        /// SHGC and solar transmittance get an empty abbreviation and no base unit, so they are
        /// shown as plain numbers.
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
        /// Returns the same dictionary instance on every call, not a copy.
        /// </summary>
        public static Dictionary<CustomFaceProperties, RenderUnit> CustomFacePropDiscription { get => _customFacePropDiscription; }

        /// <summary>
        /// GetRoomValue uses this prefix to decide which missing values fall back to the program
        /// type, and strips it to form the path inside the program type's JSON.
        /// </summary>
        private const string EnergyPath = "properties.energy.";

        /// <summary>
        /// Where each room property sits in the room's JSON. Loads the room leaves out come from its
        /// program type; properties without an entry (process loads) have no value.
        /// </summary>
        private static Dictionary<CustomRoomProperties, string> _roomPropPaths = new Dictionary<CustomRoomProperties, string>
        {
            { CustomRoomProperties.Story, "story" },
            { CustomRoomProperties.Multiplier, "multiplier" },
            { CustomRoomProperties.EnergyProgramType, EnergyPath + "program_type" },
            { CustomRoomProperties.EnergyConstructionSet, EnergyPath + "construction_set" },
            { CustomRoomProperties.EnergyHvac, EnergyPath + "hvac" },
            { CustomRoomProperties.EnergySHW, EnergyPath + "shw" },
            { CustomRoomProperties.EnergyServiceHotWaterSystem, EnergyPath + "shw" },

            { CustomRoomProperties.EnergyElectricEquipment, EnergyPath + "electric_equipment.watts_per_area" },
            { CustomRoomProperties.EnergyGasEquipment, EnergyPath + "gas_equipment.watts_per_area" },
            { CustomRoomProperties.EnergyInfiltration, EnergyPath + "infiltration.flow_per_exterior_area" },
            { CustomRoomProperties.EnergyLighting, EnergyPath + "lighting.watts_per_area" },
            { CustomRoomProperties.EnergyPeople, EnergyPath + "people.people_per_area" },
            { CustomRoomProperties.EnergyAreaPeople, EnergyPath + "people.people_per_area" },
            { CustomRoomProperties.EnergyServiceHotWater, EnergyPath + "service_hot_water.flow_per_area" },

            { CustomRoomProperties.EnergyElectricEquipmentSchedule, EnergyPath + "electric_equipment.schedule" },
            { CustomRoomProperties.EnergyGasEquipmentSchedule, EnergyPath + "gas_equipment.schedule" },
            { CustomRoomProperties.EnergyInfiltrationSchedule, EnergyPath + "infiltration.schedule" },
            { CustomRoomProperties.EnergyLightingSchedule, EnergyPath + "lighting.schedule" },
            { CustomRoomProperties.EnergyPeopleSchedule, EnergyPath + "people.occupancy_schedule" },
            { CustomRoomProperties.EnergyPeopleActivitySchedule, EnergyPath + "people.activity_schedule" },
            { CustomRoomProperties.EnergyServiceHotWaterSchedule, EnergyPath + "service_hot_water.schedule" },
            { CustomRoomProperties.EnergyCoolingSchedule, EnergyPath + "setpoint.cooling_schedule" },
            { CustomRoomProperties.EnergyHeatingSchedule, EnergyPath + "setpoint.heating_schedule" },
            { CustomRoomProperties.EnergyHumidifyingSchedule, EnergyPath + "setpoint.humidifying_schedule" },
            { CustomRoomProperties.EnergyDehumidifyingSchedule, EnergyPath + "setpoint.dehumidifying_schedule" },

            { CustomRoomProperties.EnergyVentilationPerArea, EnergyPath + "ventilation.flow_per_area" },
            { CustomRoomProperties.EnergyVentilationPerPerson, EnergyPath + "ventilation.flow_per_person" },
            { CustomRoomProperties.EnergyVentilationPerZone, EnergyPath + "ventilation.flow_per_zone" },
            { CustomRoomProperties.EnergyVentilationACH, EnergyPath + "ventilation.air_changes_per_hour" },
            { CustomRoomProperties.EnergyVentilationSchedule, EnergyPath + "ventilation.schedule" },

            { CustomRoomProperties.RadianceModifierSet, "properties.radiance.modifier_set" },
        };

        /// <summary>
        /// Where each face property sits in the face's JSON; the construction values are worked out
        /// from the library instead.
        /// </summary>
        private static Dictionary<CustomFaceProperties, string> _facePropPaths = new Dictionary<CustomFaceProperties, string>
        {
            { CustomFaceProperties.FaceType, "face_type" },
            { CustomFaceProperties.BoundaryCondition, "boundary_condition.type" },
            { CustomFaceProperties.EnergyConstruction, EnergyPath + "construction" },
            { CustomFaceProperties.EnergyVentCrackFlowCoefficient, EnergyPath + "vent_crack.flow_coefficient" },
            { CustomFaceProperties.EnergyVentCrackFlowExponent, EnergyPath + "vent_crack.flow_exponent" },
            { CustomFaceProperties.RadianceModifier, "properties.radiance.modifier" },
            { CustomFaceProperties.RadianceModifierBlk, "properties.radiance.modifier_blk" },
        };

        /// <summary>
        /// A room's value of a property: a number in the schema's base unit or a text, null when not
        /// set. A load the room does not set is read from its program type in the library.
        /// </summary>
        internal static object GetRoomValue(Room room, CustomRoomProperties prop, ModelEnergyProperties lib)
        {
            // Properties with no path, such as EnergyProcess and EnergyProcessSchedule, return
            // null. EnergySHW and EnergyServiceHotWaterSystem share the "shw" path.
            if (!_roomPropPaths.TryGetValue(prop, out var path))
                return null;
            // The whole room is serialized and parsed again on every call.
            var json = JObject.Parse(room.ToJson());
            // Returns null when any step of the dotted path is absent, for example a room with no
            // lighting object.
            var token = json.SelectToken(path);
            // Only energy paths fall back; story, multiplier and radiance values stay null when
            // absent.
            if (token == null && path.StartsWith(EnergyPath))
            {
                var programId = (string)json.SelectToken(EnergyPath + "program_type");
                // The program type is matched by identifier in the library; no match leaves the
                // value null.
                var program = lib.ProgramTypeList.FirstOrDefault(b => b.Identifier == programId) as HoneybeeObject;
                // The path is looked up without the prefix, so
                // "properties.energy.lighting.watts_per_area" becomes "lighting.watts_per_area" in
                // the program type's JSON.
                token = program == null ? null : JObject.Parse(program.ToJson()).SelectToken(path.Substring(EnergyPath.Length));
            }
            // Only leaf tokens yield a value, and an object or array at the path gives null.
            // Json.NET returns integers as long and decimals as double.
            var value = (token as JValue)?.Value;
            // Area per person is the inverse of the people per area the schema keeps.
            if (prop == CustomRoomProperties.EnergyAreaPeople && value != null)
                value = System.Convert.ToDouble(value) > 0 ? 1 / System.Convert.ToDouble(value) : (object)null;
            // For EnergyAreaPeople the value was inverted just above: 0.05 people per square meter
            // becomes 20 square meters per person, and zero or a negative value becomes null.
            return value;
        }

        /// <summary>
        /// A face's value of a property, as GetRoomValue. R-value and U-value come from the face's own
        /// opaque construction in the library, its layers in series without air films; the other
        /// construction values are not worked out for faces.
        /// </summary>
        internal static object GetFaceValue(Face face, CustomFaceProperties prop, ModelEnergyProperties lib)
        {
            // Path-mapped face properties are read directly from the face's JSON with no library
            // fallback.
            if (_facePropPaths.TryGetValue(prop, out var path))
                return (JObject.Parse(face.ToJson()).SelectToken(path) as JValue)?.Value;
            // Of the unmapped properties only R-value and U-value are computed; U-factor, SHGC,
            // solar transmittance and the radiance averages return null.
            if (prop != CustomFaceProperties.EnergyRValue && prop != CustomFaceProperties.EnergyUValue)
                return null;

            // A construction that is not found, or is not an OpaqueConstructionAbridged, leaves
            // construction null and the result null.
            var construction = lib.ConstructionList.FirstOrDefault(b => b.Identifier == face.Properties?.Energy?.Construction) as OpaqueConstructionAbridged;
            // Materials are looked up by identifier in layer order. OfType drops any that are
            // missing or not an EnergyMaterial, and the count check below detects the shortfall.
            var layers = construction?.Materials.Select(id => lib.MaterialList.FirstOrDefault(b => b.Identifier == id)).OfType<EnergyMaterial>().ToList();
            // Layers the library lacks, or that have no thickness and conductivity, leave it unknown.
            if (layers == null || layers.Count != construction.Materials.Count)
                return null;
            // Layers add in series: 0.2 m at conductivity 1.0 plus 0.1 m at 0.04 gives 0.2 + 2.5 =
            // 2.7 square meter kelvin per watt.
            var rValue = layers.Sum(b => b.Thickness / b.Conductivity);
            // U-value is the reciprocal, about 0.37 watts per square meter kelvin in that example.
            return prop == CustomFaceProperties.EnergyRValue ? rValue : 1 / rValue;
        }

    }
}
