// Stand-in for HoneybeeSchema (the building-model schema library): radiance objects (sensor grids, views, modifiers, modifier sets). Working replacement, see README.
using System.Collections.Generic;
using HoneybeeSchema.Radiance;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace HoneybeeSchema.Radiance
{
    /// <summary>A radiance modifier (material).</summary>
    public interface IModifier : IIDdBase
    {
    }
}

namespace HoneybeeSchema
{
    /// <summary>Kind of a radiance view: perspective, hemispherical fisheye, parallel, cylindrical, angular fisheye, planisphere.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ViewType
    {
        v,
        h,
        l,
        c,
        a,
        s,
    }

    /// <summary>Base of sensor grids and views: a room and a group they belong to.</summary>
    public abstract class RadianceAsset : IDdBaseModel
    {
        /// <summary>Identifier of the room the asset belongs to.</summary>
        public string RoomIdentifier { get; set; }

        /// <summary>Identifier of the group the asset belongs to.</summary>
        public string GroupIdentifier { get; set; }
    }

    /// <summary>One sensor: position and direction.</summary>
    public class Sensor : HoneybeeObject
    {
        /// <summary>A sensor at a position looking along a direction.</summary>
        public Sensor(List<double> pos, List<double> dir)
        {
            Pos = pos;
            Dir = dir;
        }

        /// <summary>Position [x, y, z].</summary>
        public List<double> Pos { get; set; }

        /// <summary>Direction [x, y, z].</summary>
        public List<double> Dir { get; set; }
    }

    /// <summary>A grid of sensors, with an optional mesh.</summary>
    public class SensorGrid : RadianceAsset
    {
        /// <summary>For JSON.</summary>
        private SensorGrid() { }

        /// <summary>A grid from its sensors and an optional mesh.</summary>
        public SensorGrid(string identifier, List<Sensor> sensors, string displayName = null, object userData = null,
            string roomIdentifier = null, Mesh3D mesh = null, string groupIdentifier = null)
        {
            Identifier = identifier;
            Sensors = sensors;
            DisplayName = displayName;
            UserData = userData;
            RoomIdentifier = roomIdentifier;
            Mesh = mesh;
            GroupIdentifier = groupIdentifier;
        }

        /// <summary>The sensors.</summary>
        public List<Sensor> Sensors { get; set; }

        /// <summary>The mesh the sensors sit on.</summary>
        public Mesh3D Mesh { get; set; }

        /// <summary>Deep copy.</summary>
        public SensorGrid DuplicateSensorGrid() => Duplicate<SensorGrid>();

        /// <summary>Reads from JSON.</summary>
        public static SensorGrid FromJson(string json) => FromJson<SensorGrid>(json);
    }

    /// <summary>A radiance camera view.</summary>
    public class View : RadianceAsset
    {
        /// <summary>For JSON.</summary>
        private View() { }

        /// <summary>A view from position, direction and up vector (each [x, y, z]).</summary>
        public View(string identifier, List<double> position, List<double> direction, List<double> upVector, string displayName = null,
            object userData = null, string roomIdentifier = null, ViewType viewType = ViewType.v, double hSize = 60, double vSize = 60,
            string groupIdentifier = null)
        {
            Identifier = identifier;
            Position = position;
            Direction = direction;
            UpVector = upVector;
            DisplayName = displayName;
            UserData = userData;
            RoomIdentifier = roomIdentifier;
            ViewType = viewType;
            HSize = hSize;
            VSize = vSize;
            GroupIdentifier = groupIdentifier;
        }

        /// <summary>Camera position.</summary>
        public List<double> Position { get; set; }

        /// <summary>Look direction.</summary>
        public List<double> Direction { get; set; }

        /// <summary>Up vector.</summary>
        public List<double> UpVector { get; set; }

        /// <summary>Projection.</summary>
        public ViewType ViewType { get; set; } = ViewType.v;

        /// <summary>Horizontal view size (degrees or model units).</summary>
        public double HSize { get; set; } = 60;

        /// <summary>Vertical view size.</summary>
        public double VSize { get; set; } = 60;

        /// <summary>Deep copy.</summary>
        public View DuplicateView() => Duplicate<View>();

        /// <summary>Reads from JSON.</summary>
        public static View FromJson(string json) => FromJson<View>(json);
    }

    /// <summary>Radiance modifier: plastic (diffuse with some specularity).</summary>
    public class Plastic : IDdBaseModel, IModifier
    {
        /// <summary>A grey plastic with the given reflectance.</summary>
        public Plastic(string identifier, double rReflectance = 0.5, double gReflectance = 0.5, double bReflectance = 0.5,
            double specularity = 0, double roughness = 0, string displayName = null)
        {
            Identifier = identifier;
            RReflectance = rReflectance;
            GReflectance = gReflectance;
            BReflectance = bReflectance;
            Specularity = specularity;
            Roughness = roughness;
            DisplayName = displayName;
        }

        /// <summary>Red reflectance.</summary>
        public double RReflectance { get; set; }

        /// <summary>Green reflectance.</summary>
        public double GReflectance { get; set; }

        /// <summary>Blue reflectance.</summary>
        public double BReflectance { get; set; }

        /// <summary>Specular fraction.</summary>
        public double Specularity { get; set; }

        /// <summary>Surface roughness.</summary>
        public double Roughness { get; set; }
    }

    /// <summary>Radiance modifier: glass with a transmissivity.</summary>
    public class Glass : IDdBaseModel, IModifier
    {
        /// <summary>A glass with the given transmissivity.</summary>
        public Glass(string identifier, double rTransmissivity = 0.6, double gTransmissivity = 0.6, double bTransmissivity = 0.6,
            string displayName = null)
        {
            Identifier = identifier;
            RTransmissivity = rTransmissivity;
            GTransmissivity = gTransmissivity;
            BTransmissivity = bTransmissivity;
            DisplayName = displayName;
        }

        /// <summary>Red transmissivity.</summary>
        public double RTransmissivity { get; set; }

        /// <summary>Green transmissivity.</summary>
        public double GTransmissivity { get; set; }

        /// <summary>Blue transmissivity.</summary>
        public double BTransmissivity { get; set; }
    }

    /// <summary>A modifier set: modifier identifiers per kind of surface (kept as free JSON beyond identity).</summary>
    public class ModifierSetAbridged : IDdBaseModel
    {
        /// <summary>A modifier set with an identifier.</summary>
        public ModifierSetAbridged(string identifier, string displayName = null)
        {
            Identifier = identifier;
            DisplayName = displayName;
        }
    }

    /// <summary>A model's radiance library (modifiers, modifier sets) and its sensor grids and views.</summary>
    public class ModelRadianceProperties : HoneybeeObject
    {
        /// <summary>Properties from their lists (null lists stay null).</summary>
        public ModelRadianceProperties(List<IModifier> modifiers = null, List<ModifierSetAbridged> modifierSets = null,
            List<SensorGrid> sensorGrids = null, List<View> views = null)
        {
            Modifiers = modifiers;
            ModifierSets = modifierSets;
            SensorGrids = sensorGrids;
            Views = views;
        }

        /// <summary>Modifier library.</summary>
        public List<IModifier> Modifiers { get; set; }

        /// <summary>Modifier set library.</summary>
        public List<ModifierSetAbridged> ModifierSets { get; set; }

        /// <summary>Sensor grids of the model.</summary>
        public List<SensorGrid> SensorGrids { get; set; }

        /// <summary>Views of the model.</summary>
        public List<View> Views { get; set; }

        /// <summary>The modifiers as IModifier.</summary>
        [JsonIgnore]
        public List<IModifier> ModifierList => Library.Objects<IModifier>(Modifiers);

        /// <summary>The modifier sets.</summary>
        [JsonIgnore]
        public List<ModifierSetAbridged> ModifierSetList => ModifierSets == null ? new List<ModifierSetAbridged>() : new List<ModifierSetAbridged>(ModifierSets);

        /// <summary>A small default library: a generic plastic for each surface kind, a generic glass, a default modifier set.</summary>
        public static ModelRadianceProperties Default => new ModelRadianceProperties(
            new List<IModifier>
            {
                new Plastic("generic_wall_0.50", 0.5, 0.5, 0.5, displayName: "Generic Wall 50%"),
                new Plastic("generic_floor_0.20", 0.2, 0.2, 0.2, displayName: "Generic Floor 20%"),
                new Plastic("generic_ceiling_0.80", 0.8, 0.8, 0.8, displayName: "Generic Ceiling 80%"),
                new Plastic("generic_context_0.20", 0.2, 0.2, 0.2, displayName: "Generic Context 20%"),
                new Glass("generic_exterior_window_vis_0.64", 0.64, 0.64, 0.64, "Generic Exterior Window 64%"),
            },
            new List<ModifierSetAbridged> { new ModifierSetAbridged("Generic_Interior_Visible_Modifier_Set", "Generic Interior Visible Modifier Set") },
            new List<SensorGrid>(), new List<View>());

        /// <summary>Deep copy.</summary>
        public ModelRadianceProperties DuplicateModelRadianceProperties() => Duplicate<ModelRadianceProperties>();

        /// <summary>Adds a modifier unless one with its identifier is there.</summary>
        public void AddModifier(IModifier modifier) => Modifiers = Library.Add(Modifiers, modifier, m => m);

        /// <summary>Adds the modifiers not there by identifier.</summary>
        public void AddModifiers(IEnumerable<IModifier> modifiers) => Library.AddAll(modifiers, AddModifier);

        /// <summary>Adds a modifier set unless one with its identifier is there.</summary>
        public void AddModifierSet(ModifierSetAbridged modifierSet) => ModifierSets = Library.Add(ModifierSets, modifierSet, m => m);

        /// <summary>Adds the modifier sets not there by identifier.</summary>
        public void AddModifierSets(IEnumerable<ModifierSetAbridged> modifierSets) => Library.AddAll(modifierSets, AddModifierSet);

        /// <summary>Adds the other's modifiers and modifier sets that this one lacks (grids and views are not merged).</summary>
        public void MergeWith(ModelRadianceProperties other)
        {
            if (other == null)
                return;
            AddModifiers(other.ModifierList);
            AddModifierSets(other.ModifierSetList);
        }
    }
}
