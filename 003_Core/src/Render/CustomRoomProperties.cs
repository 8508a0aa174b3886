/*
 * Names the room properties a legend can show. RenderUtility maps most of them to a JSON path in
 * the room, and energy loads fall back to the room's program type.
 */
namespace Core.Render
{
    public enum CustomRoomProperties
    {
        Story,
        Multiplier,

        EnergyProgramType,
        EnergyConstructionSet,
        EnergyHvac,
        EnergySHW,

        EnergyElectricEquipment,
        EnergyGasEquipment,
        EnergyInfiltration,
        EnergyLighting,
        EnergyPeople,
        /// <summary>
        /// Reads the same people-per-area field as EnergyPeople, and GetRoomValue inverts it into
        /// area per person.
        /// </summary>
        EnergyAreaPeople,
        EnergyServiceHotWater,
        /// <summary>
        /// Has no JSON path in RenderUtility, so GetRoomValue returns null for it.
        /// </summary>
        EnergyProcess,

        EnergyElectricEquipmentSchedule,
        EnergyGasEquipmentSchedule,
        EnergyInfiltrationSchedule,
        EnergyLightingSchedule,
        EnergyPeopleSchedule,
        EnergyPeopleActivitySchedule,
        EnergyServiceHotWaterSchedule,
        EnergyProcessSchedule,
        EnergyCoolingSchedule,
        EnergyHeatingSchedule,
        EnergyHumidifyingSchedule,
        EnergyDehumidifyingSchedule,
        EnergyServiceHotWaterSystem,

        EnergyVentilationPerArea,
        EnergyVentilationPerPerson,
        EnergyVentilationPerZone,
        EnergyVentilationACH,
        EnergyVentilationSchedule,

        RadianceModifierSet,
    };
}
