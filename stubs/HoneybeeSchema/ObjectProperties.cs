// Stand-in for HoneybeeSchema (the building-model schema library): energy and radiance properties of rooms, faces and sub-faces. Working replacement, see README.
namespace HoneybeeSchema
{
    /// <summary>Energy and radiance properties of a room.</summary>
    public class RoomPropertiesAbridged : HoneybeeObject
    {
        /// <summary>Properties with optional parts.</summary>
        public RoomPropertiesAbridged(RoomEnergyPropertiesAbridged energy = null, RoomRadiancePropertiesAbridged radiance = null)
        {
            Energy = energy;
            Radiance = radiance;
        }

        /// <summary>Energy part.</summary>
        public RoomEnergyPropertiesAbridged Energy { get; set; }

        /// <summary>Radiance part.</summary>
        public RoomRadiancePropertiesAbridged Radiance { get; set; }
    }

    /// <summary>Energy and radiance properties of a face.</summary>
    public class FacePropertiesAbridged : HoneybeeObject
    {
        /// <summary>Properties with optional parts.</summary>
        public FacePropertiesAbridged(FaceEnergyPropertiesAbridged energy = null, FaceRadiancePropertiesAbridged radiance = null)
        {
            Energy = energy;
            Radiance = radiance;
        }

        /// <summary>Energy part.</summary>
        public FaceEnergyPropertiesAbridged Energy { get; set; }

        /// <summary>Radiance part.</summary>
        public FaceRadiancePropertiesAbridged Radiance { get; set; }
    }

    /// <summary>Energy and radiance properties of an aperture.</summary>
    public class AperturePropertiesAbridged : HoneybeeObject
    {
        /// <summary>Properties with optional parts.</summary>
        public AperturePropertiesAbridged(ApertureEnergyPropertiesAbridged energy = null, ApertureRadiancePropertiesAbridged radiance = null)
        {
            Energy = energy;
            Radiance = radiance;
        }

        /// <summary>Energy part.</summary>
        public ApertureEnergyPropertiesAbridged Energy { get; set; }

        /// <summary>Radiance part.</summary>
        public ApertureRadiancePropertiesAbridged Radiance { get; set; }
    }

    /// <summary>Energy and radiance properties of a door.</summary>
    public class DoorPropertiesAbridged : HoneybeeObject
    {
        /// <summary>Properties with optional parts.</summary>
        public DoorPropertiesAbridged(DoorEnergyPropertiesAbridged energy = null, DoorRadiancePropertiesAbridged radiance = null)
        {
            Energy = energy;
            Radiance = radiance;
        }

        /// <summary>Energy part.</summary>
        public DoorEnergyPropertiesAbridged Energy { get; set; }

        /// <summary>Radiance part.</summary>
        public DoorRadiancePropertiesAbridged Radiance { get; set; }
    }

    /// <summary>Energy and radiance properties of a shade.</summary>
    public class ShadePropertiesAbridged : HoneybeeObject
    {
        /// <summary>Properties with optional parts.</summary>
        public ShadePropertiesAbridged(ShadeEnergyPropertiesAbridged energy = null, ShadeRadiancePropertiesAbridged radiance = null)
        {
            Energy = energy;
            Radiance = radiance;
        }

        /// <summary>Energy part.</summary>
        public ShadeEnergyPropertiesAbridged Energy { get; set; }

        /// <summary>Radiance part.</summary>
        public ShadeRadiancePropertiesAbridged Radiance { get; set; }
    }

    /// <summary>Energy properties of a room: resource identifiers and loads.</summary>
    public class RoomEnergyPropertiesAbridged : HoneybeeObject
    {
        /// <summary>Empty properties (everything from the model defaults).</summary>
        public RoomEnergyPropertiesAbridged(string constructionSet = null, string programType = null, string hvac = null, string shw = null)
        {
            ConstructionSet = constructionSet;
            ProgramType = programType;
            Hvac = hvac;
            Shw = shw;
        }

        /// <summary>Construction set identifier.</summary>
        public string ConstructionSet { get; set; }

        /// <summary>Program type identifier.</summary>
        public string ProgramType { get; set; }

        /// <summary>HVAC system identifier.</summary>
        public string Hvac { get; set; }

        /// <summary>Hot water system identifier.</summary>
        public string Shw { get; set; }

        /// <summary>Occupancy load.</summary>
        public PeopleAbridged People { get; set; }

        /// <summary>Lighting load.</summary>
        public LightingAbridged Lighting { get; set; }

        /// <summary>Electric equipment load.</summary>
        public ElectricEquipmentAbridged ElectricEquipment { get; set; }

        /// <summary>Gas equipment load.</summary>
        public GasEquipmentAbridged GasEquipment { get; set; }

        /// <summary>Infiltration load.</summary>
        public InfiltrationAbridged Infiltration { get; set; }

        /// <summary>Ventilation requirement.</summary>
        public VentilationAbridged Ventilation { get; set; }

        /// <summary>Thermostat setpoints.</summary>
        public SetpointAbridged Setpoint { get; set; }

        /// <summary>Deep copy.</summary>
        public RoomEnergyPropertiesAbridged DuplicateRoomEnergyPropertiesAbridged() => Duplicate<RoomEnergyPropertiesAbridged>();
    }

    /// <summary>Occupancy load (fields beyond identity kept as extra JSON).</summary>
    public class PeopleAbridged : IDdBaseModel { }

    /// <summary>Lighting load.</summary>
    public class LightingAbridged : IDdBaseModel { }

    /// <summary>Electric equipment load.</summary>
    public class ElectricEquipmentAbridged : IDdBaseModel { }

    /// <summary>Gas equipment load.</summary>
    public class GasEquipmentAbridged : IDdBaseModel { }

    /// <summary>Infiltration load.</summary>
    public class InfiltrationAbridged : IDdBaseModel { }

    /// <summary>Ventilation requirement.</summary>
    public class VentilationAbridged : IDdBaseModel { }

    /// <summary>Thermostat setpoints.</summary>
    public class SetpointAbridged : IDdBaseModel { }

    /// <summary>Energy properties of a face, aperture, door or shade: the construction identifier.</summary>
    public abstract class ConstructionPropertiesAbridged : HoneybeeObject
    {
        /// <summary>Construction identifier (null: from the construction set).</summary>
        public string Construction { get; set; }
    }

    /// <summary>Energy properties of a face.</summary>
    public class FaceEnergyPropertiesAbridged : ConstructionPropertiesAbridged
    {
        /// <summary>Properties with an optional construction.</summary>
        public FaceEnergyPropertiesAbridged(string construction = null, object ventCrack = null) { Construction = construction; }
    }

    /// <summary>Energy properties of an aperture.</summary>
    public class ApertureEnergyPropertiesAbridged : ConstructionPropertiesAbridged
    {
        /// <summary>Properties with an optional construction.</summary>
        public ApertureEnergyPropertiesAbridged(string construction = null, object ventOpening = null) { Construction = construction; }
    }

    /// <summary>Energy properties of a door.</summary>
    public class DoorEnergyPropertiesAbridged : ConstructionPropertiesAbridged
    {
        /// <summary>Properties with an optional construction.</summary>
        public DoorEnergyPropertiesAbridged(string construction = null, object ventOpening = null) { Construction = construction; }
    }

    /// <summary>Energy properties of a shade.</summary>
    public class ShadeEnergyPropertiesAbridged : ConstructionPropertiesAbridged
    {
        /// <summary>Properties with an optional construction.</summary>
        public ShadeEnergyPropertiesAbridged(string construction = null, string transmittanceSchedule = null) { Construction = construction; }
    }

    /// <summary>Radiance properties of a face, aperture, door or shade: the modifier identifier.</summary>
    public abstract class ModifierPropertiesAbridged : HoneybeeObject
    {
        /// <summary>Modifier identifier (null: from the modifier set).</summary>
        public string Modifier { get; set; }
    }

    /// <summary>Radiance properties of a face.</summary>
    public class FaceRadiancePropertiesAbridged : ModifierPropertiesAbridged
    {
        /// <summary>Properties with optional modifiers.</summary>
        public FaceRadiancePropertiesAbridged(string modifier = null, string modifierBlk = null) { Modifier = modifier; }
    }

    /// <summary>Radiance properties of an aperture.</summary>
    public class ApertureRadiancePropertiesAbridged : ModifierPropertiesAbridged
    {
        /// <summary>Properties with optional modifiers.</summary>
        public ApertureRadiancePropertiesAbridged(string modifier = null, string modifierBlk = null) { Modifier = modifier; }
    }

    /// <summary>Radiance properties of a door.</summary>
    public class DoorRadiancePropertiesAbridged : ModifierPropertiesAbridged
    {
        /// <summary>Properties with optional modifiers.</summary>
        public DoorRadiancePropertiesAbridged(string modifier = null, string modifierBlk = null) { Modifier = modifier; }
    }

    /// <summary>Radiance properties of a shade.</summary>
    public class ShadeRadiancePropertiesAbridged : ModifierPropertiesAbridged
    {
        /// <summary>Properties with optional modifiers.</summary>
        public ShadeRadiancePropertiesAbridged(string modifier = null, string modifierBlk = null) { Modifier = modifier; }
    }

    /// <summary>Radiance properties of a room: the modifier set identifier.</summary>
    public class RoomRadiancePropertiesAbridged : HoneybeeObject
    {
        /// <summary>Properties with an optional modifier set.</summary>
        public RoomRadiancePropertiesAbridged(string modifierSet = null) { ModifierSet = modifierSet; }

        /// <summary>Modifier set identifier.</summary>
        public string ModifierSet { get; set; }

        /// <summary>Deep copy.</summary>
        public RoomRadiancePropertiesAbridged DuplicateRoomRadiancePropertiesAbridged() => Duplicate<RoomRadiancePropertiesAbridged>();
    }
}
